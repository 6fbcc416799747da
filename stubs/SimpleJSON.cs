// Stand-in for the SimpleJSON library: parses with Newtonsoft.Json and offers the indexer and Value
// that the scripts read.
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONNode
    {
        private readonly JToken token;
        internal JSONNode(JToken token) { this.token = token; }

        public JSONNode this[string key] => new JSONNode((token as JObject)?[key]);

        public string Value => token == null || token.Type == JTokenType.Null ? "" : token.Type == JTokenType.String ? (string)token : token.ToString();
    }

    public static class JSON
    {
        public static JSONNode Parse(string text) => new JSONNode(JToken.Parse(text));
    }
}
