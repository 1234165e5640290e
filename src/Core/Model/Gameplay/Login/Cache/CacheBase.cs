/*
 * Keeps a JSON index file in the device data folder that lists cached data files, each with a
 * hash, client version, creation time and last access time. Subclasses call LoadInfo first, which
 * reads the index or falls back to an empty one. They then call DeleteOldVersions, which drops
 * entries whose recorded client version is below the running build's and deletes their files.
 * SaveInfo writes an index back to disk. All file work here catches and logs exceptions, so a
 * failure leaves the cache empty or unchanged instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Helpers;
using Assets.Core.Dependencies.Logging;
using Json;

namespace Assets.Core.Model.Gameplay.Login.Cache
{
    public abstract class CacheBase
    {
        protected readonly ILog Log;

        /// <summary>
        /// Format for data file names, supplied by the subclass, for example "static-{0}.dat".
        /// </summary>
        protected string DataFileNameFormat;
        /// <summary>
        /// Ends with "/" so that file names can be appended directly.
        /// </summary>
        protected readonly string _path;
        /// <summary>
        /// Parsed with int.Parse, so construction throws if the build's client version is not a
        /// plain integer. Each entry's ClientVersion is compared against this value.
        /// </summary>
        protected readonly int _clientVersion;
        /// <summary>
        /// Null until LoadInfo or CreateInfo runs, and every member that reads Items depends on one
        /// of them having run.
        /// </summary>
        protected Info _info;
        /// <summary>
        /// The initializer value is always overwritten by the constructor's infoFileName argument.
        /// </summary>
        protected readonly string _infoFileName = "static.dat";

        protected CacheBase(string fileFormat, string infoFileName)
        {
            _infoFileName = infoFileName;
            Log = LogManager.GetLogger(GetType());

            DataFileNameFormat = fileFormat;
            _path = DeviceManager.GetDeviceDataFolder() + "/";
            _clientVersion = int.Parse(BuildSettings.ClientVersion);

            Log.Info("Path: " + _path);
        }

        protected static readonly Encoding Encoding = Encoding.UTF8;

        /// <summary>
        /// A missing file, JSON that parses to null or lacks a list, and any exception all end with
        /// an empty index, so _info and _info.Items are non-null after this call.
        /// </summary>
        protected void LoadInfo()
        {
            try
            {
                if (!System.IO.File.Exists(_path + _infoFileName))
                {
                    Log.Info("Initialize info");
                    CreateInfo();
                    return;
                }

                var infoStr = System.IO.File.ReadAllText(_path + _infoFileName, Encoding);

                _info = infoStr.FromJsonStr<Info>();
                if (_info == null || _info.Items == null)
                {
                    Log.InfoFormat("Info is not loaded");
                    CreateInfo();
                    return;
                }

                Log.InfoFormat("Loaded info: {0} items", _info.Items.Count);
            }
            catch (Exception ex)
            {
                Log.Error("Unable to load info, empty info will be used", ex);
                CreateInfo();
            }
        }

        /// <summary>
        /// Writes whichever index it is given, not necessarily _info. Callers assign _info after
        /// this returns even if the write failed, so memory and disk can differ until the next
        /// successful save.
        /// </summary>
        protected void SaveInfo(Info info)
        {
            try
            {
                System.IO.File.WriteAllText(_path + _infoFileName, info.ToJsonStr(), Encoding);
                Log.InfoFormat("Saved info: {0} items", info.Items.Count);
            }
            catch (Exception ex)
            {
                Log.Error("Unable to save info, changes will not be applied", ex);
            }
        }

        protected void CreateInfo()
        {
            _info = new Info
            {
                Items = new List<CacheInfo>()
            };
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift entries not yet visited. With build 120
        /// and entries at versions 118, 120 and 121, only the 118 entry is removed. The index is
        /// not saved here, so the removal reaches disk only with the next SaveInfo.
        /// </summary>
        protected void DeleteOldVersions()
        {
            try
            {
                for (int i = _info.Items.Count - 1; i >= 0; i--)
                {
                    var item = _info.Items[i];
                    if (item.ClientVersion >= _clientVersion)
                        continue;

                    _info.Items.RemoveAt(i);
                    DeleteFile(_path + item.FileName);
                    Log.InfoFormat("Deleted file with old version. [Name: {0}, Version: {1}]", item.FileName,
                        item.ClientVersion);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error on old version delete", ex);
            }
        }

        /// <summary>
        /// Failures are logged as warnings and swallowed, so an entry can leave the index while its
        /// file stays on disk.
        /// </summary>
        protected void DeleteFile(string path)
        {
            try
            {
                System.IO.File.Delete(path);
            }
            catch (Exception ex)
            {
                Log.Warn("Unable to delete file: " + path, ex);
            }
        }

        /// <summary>
        /// The short JSON keys are the field names stored in existing index files; changing them
        /// stops old files from mapping onto these fields.
        /// </summary>
        protected class CacheInfo
        {
            [JsonAttribute("n")]
            public string FileName;

            [JsonAttribute("h")]
            public string Hash;

            [JsonAttribute("v")]
            public int ClientVersion;

            [JsonAttribute("c")]
            public DateTime CreationTime;

            [JsonAttribute("a")]
            public DateTime LastAccessTime;
        }

        protected class Info
        {
            [JsonAttribute("l")]
            public List<CacheInfo> Items;
        }
    }
}
