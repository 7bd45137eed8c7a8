using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace TorlaVex
{
    /// <summary>
    /// Implements advanced asset loading and unloading functions.
    /// In particular, assets which preserve other assets reduce
    /// their reference count rather than being freed when Unload is called.
    /// </summary>
    public class STContentManager : ContentManager
    {
        /// <summary>
        /// Cache entry holding the asset, a reference count that starts at 1, and the groups it
        /// belongs to, without duplicates.
        /// </summary>
        private class LoadedAsset
        {
            private object asset;
            private uint refCount;
            private List<byte> groups = new List<byte>();

            public LoadedAsset(object asset)
            {
                this.asset = asset;
                this.refCount = 1;
            }

            public void AddGroup(byte group)
            {
                if (!groups.Contains(group))
                {
                    groups.Add(group);
                }
            }

            public void RemoveGroup(byte group)
            {
                groups.Remove(group);
            }

            public bool InGroup(byte group)
            {
                return groups.Contains(group);
            }

            public object Asset
            {
                get { return asset; }
            }

            public uint RefCount
            {
                get { return refCount; }
                set { refCount = value; }
            }
        }

        private bool preserveAssets = true;

        private List<IDisposable> disposableAssets = new List<IDisposable>();
        private Dictionary<string, LoadedAsset> loadedAssets = new Dictionary<string, LoadedAsset>();

        public STContentManager(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        public STContentManager(IServiceProvider serviceProvider, string rootDirectory)
            : base(serviceProvider, rootDirectory)
        {
        }

        /// <summary>
        /// The base ContentManager overload puts assets in group 0.
        /// </summary>
        public override T Load<T>(string assetName)
        {
            return Load<T>(assetName, 0);
        }

        /// <summary>
        /// Loads and caches an asset. If the asset has
        /// already been cached, only the reference count is modified.
        /// </summary>
        public T Load<T>(string assetName, byte group)
        {
            T result;

            // On a cache hit, the reference count rises only while PreserveAssets is true. The
            // group is recorded either way.
            if (loadedAssets.ContainsKey(assetName))
            {
                LoadedAsset loadedAsset = loadedAssets[assetName];
                result = (T)loadedAsset.Asset;

                if (PreserveAssets)
                {
                    loadedAsset.RefCount++;
                }

                loadedAsset.AddGroup(group);
            }
            else
            {
                // ReadAsset reports each disposable object it creates through RecordIDisposable.
                result = ReadAsset<T>(assetName, RecordIDisposable);
                LoadedAsset loadedAsset = new LoadedAsset(result);

                // With PreserveAssets false, nothing is cached. Every Load reads the asset again,
                // and this manager never disposes it.
                if (PreserveAssets)
                {
                    loadedAssets.Add(assetName, loadedAsset);
                }

                loadedAsset.AddGroup(group);
            }

            return result;
        }

        private void RecordIDisposable(IDisposable asset)
        {
            if (PreserveAssets)
            {
                disposableAssets.Add(asset);
            }
        }

        /// <summary>
        /// Disposes every tracked disposable object whatever its reference count, then empties the
        /// cache.
        /// </summary>
        public override void Unload()
        {
            foreach (IDisposable asset in disposableAssets)
            {
                asset.Dispose();
            }

            loadedAssets.Clear();
            disposableAssets.Clear();
        }

        /// <summary>
        /// Unloads all assets in a particular group.
        /// </summary>
        /// <param name="group">Group to unload</param>
        public void UnloadGroup(byte group)
        {
            // Keys are gathered first because UnloadAsset removes entries from loadedAssets, which
            // cannot change during the foreach.
            Dictionary<string, LoadedAsset> toUnload = new Dictionary<string, LoadedAsset>();

            foreach (KeyValuePair<string, LoadedAsset> kvp in loadedAssets)
            {
                if (kvp.Value.InGroup(group))
                {
                    toUnload.Add(kvp.Key, kvp.Value);
                }
            }

            foreach (KeyValuePair<string, LoadedAsset> kvp in toUnload)
            {
                // Each member loses one reference only and leaves the group, so unloading the
                // group again leaves it alone. An asset loaded three times has its count go from 3
                // to 2 here and stays cached.
                kvp.Value.RemoveGroup(group);
                UnloadAsset(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Unloads a cached asset.
        /// If the asset is not disposable,
        /// just removes it from the cache without doing anything else.
        /// </summary>
        public void Unload(string assetName)
        {
            if (loadedAssets.ContainsKey(assetName))
            {
                LoadedAsset loadedAsset = loadedAssets[assetName];
                UnloadAsset(assetName, loadedAsset);
            }
        }

        private void UnloadAsset(string assetName, LoadedAsset loadedAsset)
        {
            // The guard keeps the unsigned count from wrapping from 0 to uint.MaxValue.
            if (loadedAsset.RefCount > 0)
            {
                loadedAsset.RefCount--;
            }

            if (loadedAsset.RefCount == 0)
            {
                // Only objects this manager recorded while PreserveAssets was true are disposed
                // here.
                if (loadedAsset.Asset is IDisposable &&
                    disposableAssets.Contains((IDisposable)loadedAsset.Asset))
                {
                    IDisposable asset = (IDisposable)loadedAsset.Asset;
                    asset.Dispose();
                    disposableAssets.Remove((IDisposable)loadedAsset.Asset);
                }

                loadedAssets.Remove(assetName);
            }
        }

        /// <summary>
        /// Returns the reference count for the requested asset.
        /// If the asset is not loaded, returns 0.
        /// </summary>
        public uint GetAssetRefCount(string assetName)
        {
            if (loadedAssets.ContainsKey(assetName))
            {
                return loadedAssets[assetName].RefCount;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets or sets whether assets should be cached (default is true).
        /// </summary>
        public bool PreserveAssets
        {
            get { return preserveAssets; }
            set { preserveAssets = value; }
        }
    }
}
