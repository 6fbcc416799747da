// Stand-in for Unity's web requests (UnityEngine.Networking): real HTTP through HttpClient. A request
// runs off the main thread; its completion, and whatever waits on it, runs in the engine's frame loop.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly HttpClient client = new HttpClient();
        private readonly HttpRequestMessage request;

        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        private UnityWebRequest(HttpMethod method, string url, IEnumerable<KeyValuePair<string, string>> fields)
        {
            request = new HttpRequestMessage(method, url);
            if (fields != null) request.Content = new FormUrlEncodedContent(fields);
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(HttpMethod.Get, uri, null);
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(HttpMethod.Post, uri, formData.fields);
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields) => new UnityWebRequest(HttpMethod.Post, uri, formFields);

        /// <summary>
        /// TryAddWithoutValidation refuses a header that HttpClient keeps on the content rather
        /// than on the request, such as Content-Type, and its false result is dropped here, so that
        /// header is never sent; Unity's SetRequestHeader does set Content-Type.
        /// </summary>
        public void SetRequestHeader(string name, string value) => request.Headers.TryAddWithoutValidation(name, value);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            Engine.Track(Task.Run(Send), operation.Complete);
            return operation;
        }

        private async Task Send()
        {
            try
            {
                using var response = await client.SendAsync(request);
                responseCode = (long)response.StatusCode;
                downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                downloadHandler.text = System.Text.Encoding.UTF8.GetString(downloadHandler.data);
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (result != Result.Success) error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
        }

        public void Dispose() => request.Dispose();
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        public string text { get; internal set; }
        public byte[] data { get; internal set; }
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }
}
