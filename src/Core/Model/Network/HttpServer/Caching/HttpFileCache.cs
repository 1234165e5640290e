/*
 * Maps request keys to temp files that hold cached HTTP response bodies. Get hands out one shared
 * item per key and gives it a fresh file path on first request. An item's Write copies a response
 * body to disk and records its content type and charset, while Read loads the file back into a
 * memory stream and passes it to the response. Clear deletes every file and forgets all keys.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Assets.Core.Model.Network.HttpServer.Caching {
    public static class HttpCache {

        /// <summary>
        /// When null or empty, files go to the system temp directory instead; it is read as each
        /// item is created, so set it before the first Get.
        /// </summary>
        public static string TempFolderPath;
        private static readonly Dictionary<string, HttpCacheItem> Items = new Dictionary<string, HttpCacheItem>();

        public static HttpCacheItem Get(string key) {
            lock (Items) {
                if (Items.ContainsKey(key)) {
                    return Items[key];
                }

                // Creating an item only picks a path; nothing is written until Write sets
                // SavedToFile.
                var item = new HttpCacheItem(key, GenerateFileName(TempFolderPath));
                Items.Add(key, item);
                return item;
            }
        }

        public static void Clear() {
            lock (Items) {
                foreach (var item in Items) {
                    item.Value.Delete();
                }

                Items.Clear();
            }
        }

        // Returns the name of a file in the temp folder
        private static string GenerateFileName(string folder = null) {
            // Path.GetTempFileName creates an empty file at once, whereas the combined random name
            // only produces a path.
            return !String.IsNullOrEmpty(folder) ?
                Path.Combine(folder, Path.GetRandomFileName() + ".tmp") :
                Path.GetTempFileName();
        }
    }

    public class HttpCacheItem {

        public HttpCacheItem(string url, string dataFilePath) {
            Url = url;
            DataFilePath = dataFilePath;
        }

        public string Url { get; private set; }
        public string DataFilePath { get; private set; }
        public string ContentType;
        public string Charset;
        public bool SavedToFile;

        public void Write(HttpResponse response) {
            // Rewinds the response body so all of it is copied, even if it was already read.
            response.HttpData.Position = 0;
            using (var fileStream = new FileStream(DataFilePath, FileMode.Create, FileAccess.Write)) {
                Copy(response.HttpData, fileStream);
            }

            ContentType = response.HttpContentType;
            Charset = response.HttpCharset;
            SavedToFile = true;
        }
        
        public void Read(HttpResponse response) {
            if (!File.Exists(DataFilePath)) {
                throw new InvalidOperationException("Cached file was not found");
            }

            var memoryStream = new MemoryStream();
            using (var fileStream = new FileStream(DataFilePath, FileMode.Open, FileAccess.Read)) {
                Copy(fileStream, memoryStream);
            }

            response.InitHttpOnOkFromCache(this, memoryStream);
        }

        private void Copy(Stream from, Stream to) {
            var buffer = new byte[4096];
            while (true) {
                var bytesRead = from.Read(buffer, 0, buffer.Length);
                if (bytesRead == 0) {
                    break;
                }
                to.Write(buffer, 0, bytesRead);
            }
        }

        public void Delete() {
            if (string.IsNullOrEmpty(DataFilePath)) {
                return;
            }
            File.Delete(DataFilePath);
        }
    }
}
