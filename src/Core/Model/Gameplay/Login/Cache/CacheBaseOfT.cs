using System;
using Json;

namespace Assets.Core.Model.Gameplay.Login.Cache
{
    /// <summary>
    /// Keeps copies of T in files of the device data folder, one a hash, named by the data file
    /// format with the hash.
    /// </summary>
    public abstract class CacheBase<T> : CacheBase
    {
        protected CacheBase(string fileFormat, string infoFileName)
            : base(fileFormat, infoFileName)
        {
        }

        /// <summary>
        /// Reading a copy counts as an access; the caller saves the info.
        /// </summary>
        protected T LoadData(CacheInfo item)
        {
            var text = System.IO.File.ReadAllText(_path + item.FileName, Encoding);
            var data = text.FromJsonStr<T>();
            item.LastAccessTime = DateTime.UtcNow;
            Log.InfoFormat("Loaded {0} (\"{1}\")", item.FileName, item.Hash);
            return data;
        }

        /// <summary>
        /// Writes the copy and returns its entry; the caller adds the entry to the info.
        /// </summary>
        protected CacheInfo SaveData(string hash, T data)
        {
            var now = DateTime.UtcNow;
            var item = new CacheInfo
            {
                FileName = string.Format(DataFileNameFormat, hash),
                Hash = hash,
                ClientVersion = _clientVersion,
                CreationTime = now,
                LastAccessTime = now,
            };
            System.IO.File.WriteAllText(_path + item.FileName, data.ToJsonStr(), Encoding);
            Log.InfoFormat("Saved {0} (\"{1}\")", item.FileName, hash);
            return item;
        }
    }
}
