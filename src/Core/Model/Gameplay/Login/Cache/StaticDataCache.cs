/*
 * Caches up to ten StaticData sets keyed by hash and indexed in "static.dat". The constructor
 * loads the index and drops entries from older builds. GetKnownHashes lists the cached hashes,
 * Load reads one set by hash, and Save adds a set, evicting the least recently accessed entries
 * once the limit is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Static;
using Json;

namespace Assets.Core.Model.Gameplay.Login.Cache
{
    public class StaticDataCache : CacheBase<StaticData>
    {
        /// <summary>
        /// After a Save the index holds at most this many entries: a full index of 10 is cut to 9
        /// before the new entry is added.
        /// </summary>
        private const int MaxNumberOfItems = 10;
        private const string InfoFileName = "static.dat";
        private const string StaticDataFileNameFormat = "static-{0}.dat";

        public StaticDataCache()
            : base(StaticDataFileNameFormat, InfoFileName)
        {
            LoadInfo();
            DeleteOldVersions();
        }

        /// <summary>
        /// Hashes come back in index order, one for each cached entry.
        /// </summary>
        public string[] GetKnownHashes()
        {
            var hashes = _info.Items.Select(i => i.Hash).ToArray();
            Log.InfoFormat("Get known hashes: {0}", hashes.ToJsonStr());
            return hashes;
        }

        /// <summary>
        /// An unknown hash throws before the try block and leaves the index as it was. A failed
        /// read removes only that entry, persists the index and rethrows.
        /// </summary>
        public StaticData Load(string hash)
        {
            var item = _info.Items.Find((i) => i.Hash == hash);
            if (item == null)
                throw new ApplicationException("Hash has not been found: \"" + hash + "\"");

            try
            {
                var data = LoadData(item);
                SaveInfo(_info);

                return data;
            }
            catch (Exception)
            {
                _info.Items.Remove(item);
                SaveInfo(_info);
                throw;
            }
        }

        public void Save(string hash, StaticData data)
        {
            try
            {
                var item = SaveData(hash, data);

                var info = new Info {Items = new List<CacheInfo>(_info.Items)};
                // Sorting by LastAccessTime in descending order puts the oldest entry at the end,
                // and the loop trims from the end while the count is at least 10. With 12 entries
                // it removes 3, leaving 9, and the new entry makes 10.
                if (info.Items.Count >= MaxNumberOfItems)
                {
                    Log.InfoFormat("Shrinking to {0} items", MaxNumberOfItems);

                    info.Items.Sort((l, r) => r.LastAccessTime.CompareTo(l.LastAccessTime));

                    while (info.Items.Count >= MaxNumberOfItems)
                    {
                        var itemIndex = info.Items.Count - 1;
                        var itemToRemove = info.Items[itemIndex];
                        info.Items.RemoveAt(itemIndex);
                        Log.InfoFormat("Removed item: {0} (\"{1}\", created at {2}, last time accessed at {3})",
                            itemToRemove.FileName, itemToRemove.Hash, itemToRemove.CreationTime,
                            itemToRemove.LastAccessTime);
                        DeleteFile(_path + itemToRemove.FileName);
                    }
                }

                info.Items.Add(item);
                SaveInfo(info);

                _info = info;
            }
            catch (Exception ex)
            {
                Log.Error("Unable to save static data", ex);
            }
        }
    }
}
