/*
 * Keeps article notes on disk in articles.dat in the device data folder. Init queues a load on the
 * main thread, which reads the JSON dictionary and passes each note through the inherited Update.
 * UpdateAndSave changes one note and then rewrites the whole file. The JSON is built on the
 * calling thread, and the file write is dispatched to the main thread. Read and write errors are
 * logged and do not propagate.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Assets.Core.Dependencies.Helpers;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Misc;
using Json;
using UnityEngine;

namespace Assets.Core.Dependencies.Kayako.Articles
{
    public class ArticlesNoteManager : NoteManager<int, ArticleNote>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly Encoding _encoding = Encoding.UTF8;
        private const string InfoFileName = "articles.dat";
        private readonly string _path;

        public ArticlesNoteManager()
        {
            // When the device folder comes back empty, the path is "/", and Save treats that value
            // as "not set".
            _path = DeviceManager.GetDeviceDataFolder() + "/";
        }

        public void Init()
        {
            Load();
        }

        public void UpdateAndSave(ArticleNote note)
        {
            Update(note);
            Save();
        }

        private void Save()
        {
            string json;
            // The JSON is built while the lock on the Notes object is held. The dispatched write
            // only captures the finished string.
            var padlock = Notes;
            lock (padlock)
            {
                json = Notes.ToJsonStr();
            }

            AppModel.MainThread.DispatchOrEnqueue("UpdateAndSave", () =>
            {
                try
                {
                    // An empty JSON string is skipped as well, so an empty result never overwrites
                    // the file.
                    if (_path.Equals("/") || string.IsNullOrEmpty(json))
                    {
                        Log.Warn("Path for articles not setted!");
                        return;
                    }

                    File.WriteAllText(_path + InfoFileName, json, _encoding);
                    Log.Info("Saved articles");
                }
                catch (Exception ex)
                {
                    Log.Error("Unable to save article, changes will not be applied", ex);
                }
            });
        }

        private void Load()
        {
            AppModel.MainThread.DispatchOrEnqueue("ArticlesNoteManager.Init", LoadInMainThread);
        }

        private void LoadInMainThread()
        {
            try
            {
                if (!File.Exists(_path + InfoFileName))
                {
                    Log.Info("Articles not savet yet");
                    return;
                }

                string json = File.ReadAllText(_path + InfoFileName, _encoding);
                // The file holds a dictionary keyed by article id. A null parse result leaves the
                // current notes untouched.
                var notes = json.FromJsonStr<System.Collections.Generic.Dictionary<int, ArticleNote>>();
                if (notes == null)
                {
                    return;
                }

                foreach (var note in notes)
                {
                    // Only the values are used. Each note goes through Update rather than
                    // replacing the collection wholesale.
                    Update(note.Value);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Unable to load articles", ex);
            }
        }
    }
}
