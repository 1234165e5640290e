/*
 * Looks up display strings by key from a key=value text asset loaded through Unity Resources under
 * "Strings/<name>". Init parses the asset into a dictionary and swaps it in, together with Locale,
 * under _locker. Localize and AppendStrings read and write that same dictionary under the same
 * lock, and both throw until Init has stored it. Keys that are missing, or whose format fails, are
 * logged and handed to NotFoundPolicy, which starts as a LocalizationPolicyEmptyString. Reset
 * drops the dictionary, so Init must run again before any lookup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using UnityEngine;

namespace Assets.Core.Views.Base.Common
{
    public class LocalizerWrapper : ILocalizator
    {
        private ILocalizationPolicy _policy;
        private Dictionary<string, string> _dictionary;
        /// <summary>
        /// Taken around the dictionary swap in Init, the lookup in Localize and the writes in
        /// AppendStrings.
        /// </summary>
        private readonly object _locker = new object();
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public LocalizerWrapper()
        {
            _policy = new LocalizationPolicyEmptyString();
        }

        #region ILocalizator impl

        public CultureInfo CurrentCulture { get; set; }

        /// <summary>
        /// Current localisation key.
        /// </summary>
        public string Locale { get; private set; }

        public bool Inited
        {
            // True only once Init has stored both a non-empty asset name and a dictionary;
            // CheckInited looks at the dictionary alone.
            get { return !string.IsNullOrEmpty(Locale) && _dictionary != null; }
        }

        public ILocalizationPolicy NotFoundPolicy
        {
            get { return _policy; }
            set
            {
                // Null is rejected, so Localize can call the policy without a null check.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _policy = value;
            }
        }

        public void Reset()
        {
            Locale = null;
            _dictionary = null;
        }

        public void Init(string csvFileName = "en")
        {
            AppModel.MainThread.CheckCurrent();

            // The name is relative to a Resources folder, so the default "en" loads Strings/en.
            var asset = Resources.Load("Strings/" + csvFileName, typeof(TextAsset)) as TextAsset;
            if (asset == null)
            {
                throw new InvalidOperationException(string.Format("LocalizerWrapper: Cannot load Text Asset with name \"{0}\". It seems that file does not exist.", csvFileName));
            }

            var stringsDictionary = ParseToDictionary(asset);
            if (stringsDictionary == null)
            {
                throw new InvalidOperationException(string.Format("LocalizerWrapper: Cannot load Text Asset with name \"{0}\". It seems that file has wrong format.", csvFileName));
            }

            lock (_locker)
            {
                // Locale comes from the loaded asset's name, not from the argument.
                Locale = asset.name;
                _dictionary = stringsDictionary;
            }
        }

        public string Localize(string key)
        {
            CheckInited();

            lock (_locker)
            {
                string result;
                if (_dictionary.TryGetValue(key, out result))
                {
                    return result;
                }
            }
            // Missing keys are logged only while AppModel.IsActive is true; the policy supplies
            // the result either way.
            if (AppModel.IsActive)
            {
                Log.WarnFormat("Localizer: Cannot find localize key '{0}'", key);
            }
            return _policy.OnKeyNotFoundHandler(key);
        }

        public string Localize(string key, params object[] args)
        {
            try
            {
                // The stored value is used as a composite format: for "Score: {0}" with args 5 the
                // result is "Score: 5". An empty format, or one that references more arguments
                // than were given, falls back to the policy.
                var format = Localize(key);
                return string.IsNullOrEmpty(format) ? _policy.OnKeyNotFoundHandler(key) : string.Format(format, args);
            }
            catch (FormatException)
            {
                Log.WarnFormat("Localizer: Invalid format. key: '{0}'", key);
            }
            return _policy.OnKeyNotFoundHandler(key);
        }

        public void AppendStrings(Dictionary<string, string> appendDict)
        {
            if (appendDict == null)
            {
                throw new ArgumentNullException("appendDict");
            }

            CheckInited();

            lock (_locker)
            {
                foreach (var pair in appendDict)
                {
                    // Indexer assignment adds new keys and overwrites existing ones, so appended
                    // strings take precedence over the loaded file.
                    _dictionary[pair.Key] = pair.Value;
                }
            }
        }

        #endregion
        [SuppressMessage("Gendarme.Rules.Performance", "AvoidRepetitiveCallsToPropertiesRule",
            Justification = "False positive.")]
        private void CheckInited()
        {
            if (_dictionary == null)
            {
                throw new InvalidOperationException("Localizer is not initialized.");
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = "Accepted")]
        private static Dictionary<string, string> ParseToDictionary(TextAsset asset)
        {
            var result = new Dictionary<string, string>();

            // Both CRLF and LF line endings are accepted and blank lines are dropped; lines
            // starting with // are treated as comments.
            var lines = asset.text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            var separators = new[] {'='};
            foreach (var line in lines)
            {
                if (line == null)
                {
                    continue;
                }
                if (line.StartsWith("//"))
                {
                    continue;
                }
                // Splitting at the first '=' only keeps any later '=' characters in the value.
                // Because empty parts are removed, a line with no key or no value yields one part
                // and is skipped.
                var separatedLine = line.Split(separators, 2, StringSplitOptions.RemoveEmptyEntries);
                if (separatedLine.Length != 2)
                {
                    continue;
                }
                var key = separatedLine[0].Trim();
                // A literal backslash-n in the file becomes a newline: "Title = Line1\nLine2"
                // gives key "Title" and a two-line value. A repeated key keeps its last value.
                var value = separatedLine[1].Trim().Replace("\\n", "\n");
                result[key] = value;
            }
            return result;
        }
    }
}
