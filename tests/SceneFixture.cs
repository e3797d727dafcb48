using System;
using UnityEngine;
using Xunit;

// The stand-in's scene is static, so tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty scene in play mode.</summary>
public abstract class SceneTest : IDisposable
{
    protected SceneTest() { Engine.Reset(); }
    public void Dispose() { Engine.Reset(); }

    /// <summary>Creates an inactive object, lets the caller set the component's fields, then activates it (Awake, OnEnable).</summary>
    protected static T Spawn<T>(string name, Action<T> setup = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        setup?.Invoke(c);
        go.SetActive(true);
        return c;
    }
}
