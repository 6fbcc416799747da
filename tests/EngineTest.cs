using UnityEngine;
using Xunit;

// The engine and the scripts' singletons are static: one test at a time, each from a reset engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest
{
    protected EngineTest()
    {
        Engine.Reset();
    }

    /// <summary>A scene object built inactive, so its scripts wake once the test has wired them and activates it.</summary>
    protected static GameObject Inactive(string name)
    {
        var gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    protected static T Widget<T>(string name = "Widget") where T : Component => new GameObject(name).AddComponent<T>();
}
