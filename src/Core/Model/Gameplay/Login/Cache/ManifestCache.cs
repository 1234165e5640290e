/*
 * Caches a single VersionedManifest under its own index file. The constructor loads the index and
 * prunes entries from older client builds. GetHash reports the stored hash, Load returns the
 * cached manifest, and Save replaces everything stored with the new manifest, so a successful Save
 * leaves exactly one entry.
 */
using System;
using System.Linq;
using Assets.Core.Model.Gameplay.Login.Bundles;

namespace Assets.Core.Model.Gameplay.Login.Cache
{
    public class ManifestCache : CacheBase<VersionedManifest>
    {
        private const string InfoFileName = "manifestinfo.dat";
        private const string ManifestCacheNameFormat = "manifest-{0}.dat";

        public ManifestCache()
            : base(ManifestCacheNameFormat, InfoFileName)
        {
            LoadInfo();
            DeleteOldVersions();
        }

        /// <summary>
        /// Returns null when nothing is cached, such as on a first run or after a failed Load
        /// cleared the index.
        /// </summary>
        public string GetHash()
        {
            if (!_info.Items.Any())
                return null;

            return _info.Items.First().Hash;
        }

        /// <summary>
        /// Any failure, including an empty index, clears the whole index, persists that, and
        /// rethrows, so the next GetHash returns null. A successful read re-saves the index before
        /// returning.
        /// </summary>
        public VersionedManifest Load()
        {
            try
            {
                if (!_info.Items.Any())
                    throw new ApplicationException("No cached manifests");

                var data = LoadData(_info.Items.First());
                SaveInfo(_info);

                return data;
            }
            catch (Exception)
            {
                _info.Items.Clear();
                SaveInfo(_info);
                throw;
            }
        }

        /// <summary>
        /// Writes the new data first, then removes every previous entry and deletes its file, then
        /// adds the new entry. Errors are logged and not rethrown.
        /// </summary>
        public void Save(string hash, VersionedManifest data)
        {
            try
            {
                var item = SaveData(hash, data);

                // Works on a copy so that _info is left untouched if anything throws before the
                // final assignment.
                var info = new Info {Items = new System.Collections.Generic.List<CacheInfo>(_info.Items)};
                while (info.Items.Count > 0)
                {
                    int index = info.Items.Count - 1;
                    CacheInfo removedItem = info.Items[index];
                    info.Items.RemoveAt(index);
                    Log.InfoFormat("Removed item: {0} (\"{1}\", created at {2}, last time accessed at {3})",
                        removedItem.FileName, removedItem.Hash, removedItem.CreationTime, removedItem.LastAccessTime);
                    DeleteFile(_path + removedItem.FileName);
                }

                info.Items.Add(item);
                SaveInfo(info);

                _info = info;
            }
            catch (Exception ex)
            {
                Log.Error("Unable to save manifest", ex);
            }
        }
    }
}
