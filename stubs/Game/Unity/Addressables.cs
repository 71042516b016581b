// Stand-in for UnityEngine.AddressableAssets: Addressables loading from the game content bundle embedded in this assembly (plain re-implementation for running without Unity).
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
    // Stand-in only: the game's content, read once from the embedded resource "game.assets" of this assembly.
    internal static class GameContent
    {
        private static AssetBundle bundle;
        private static bool loaded;

        internal static AssetBundle Bundle
        {
            get
            {
                if (!loaded)
                {
                    loaded = true;
                    var stream = typeof(GameContent).Assembly.GetManifestResourceStream("game.assets");
                    if (stream == null)
                    {
                        Debug.LogError("GameContent: embedded resource 'game.assets' is missing");
                    }
                    else
                    {
                        using (stream)
                        {
                            bundle = AssetBundle.LoadFromStream(stream);
                        }
                        if (bundle)
                        {
                            bundle.name = "game.assets";
                        }
                    }
                }
                return bundle;
            }
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            AssetBundle content = GameContent.Bundle;
            Object found = content ? content.LoadAsset(key?.ToString(), typeof(TObject)) : null;
            if (found is TObject result)
            {
                return new AsyncOperationHandle<TObject>(result, AsyncOperationStatus.Succeeded);
            }
            Debug.LogWarning($"Addressables: no {typeof(TObject).Name} asset for key '{key}'");
            return new AsyncOperationHandle<TObject>(default, AsyncOperationStatus.Failed);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed,
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(TObject result, AsyncOperationStatus status)
        {
            Result = result;
            Status = status;
        }

        public TObject Result { get; }
        public AsyncOperationStatus Status { get; }
        public TObject WaitForCompletion() => Result;
    }
}
