// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement):
// assets are found by the keys the host's side registered, as a built catalogue would hold them, and
// each load completes in the next frame; an unknown key fails.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        public string AssetGUID { get; }
        public AssetReference(string guid) { AssetGUID = guid; }
        public AsyncOperationHandle<T> LoadAssetAsync<T>() => Addressables.Load(AssetGUID, asset => (T)asset);
    }

    public class AssetReferenceGameObject : AssetReference
    {
        public AssetReferenceGameObject(string guid) : base(guid) { }
    }

    public static class Addressables
    {
        internal static readonly Dictionary<string, object> assets = new Dictionary<string, object>();

        /// <summary>Host's side: makes an asset loadable under a key.</summary>
        public static void Register(string key, object asset) => assets[key] = asset;

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null) =>
            Load((key as AssetReference)?.AssetGUID ?? key as string, asset => Engine.Clone((GameObject)asset, parent, null, null));

        internal static AsyncOperationHandle<T> Load<T>(string key, Func<object, T> make)
        {
            var handle = new AsyncOperationHandle<T>();
            Engine.Post(() =>
            {
                bool found = key != null && assets.ContainsKey(key);
                handle.Complete(found ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed, found ? make(assets[key]) : default);
            });
            return handle;
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public class AsyncOperationHandle<T>
    {
        private Action<AsyncOperationHandle<T>> handlers;
        public AsyncOperationStatus Status { get; private set; }
        public T Result { get; private set; }

        public event Action<AsyncOperationHandle<T>> Completed
        {
            add { if (Status != AsyncOperationStatus.None) value(this); else handlers += value; }
            remove { handlers -= value; }
        }

        internal void Complete(AsyncOperationStatus status, T result)
        {
            Status = status;
            Result = result;
            handlers?.Invoke(this);
        }
    }
}
