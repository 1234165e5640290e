/*
 * Thread-shared cache of promotion texts and image bundle names, both keyed by integer id.
 * Lookups, merges and clearing all take the same lock, so a reader never sees a dictionary
 * mid-update. Update merges rather than replaces, so ids absent from a response keep their earlier
 * values until Clear.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.PromotionOffers.Data;

namespace Assets.Core.Model.Gameplay.PromotionOffers
{
    public class PromotionContentManager
    {
        private readonly Dictionary<int, string> _localizationById;
        private readonly Dictionary<int, string> _imageBundleNameToId;
        /// <summary>
        /// A single lock guards both dictionaries together.
        /// </summary>
        private readonly object _syncObject = new object();


        public PromotionContentManager()
        {
            _localizationById = new Dictionary<int, string>();
            _imageBundleNameToId = new Dictionary<int, string>();
        }

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public string GetLocalization(int localizationId)
        {
            string val;
            GetVal(_localizationById, localizationId, out val);
            return val;
        }

        public string GetBundleName(int imageId)
        {
            string val;
            GetVal(_imageBundleNameToId, imageId, out val);
            return val;
        }

        /// <summary>
        /// TryGetValue leaves val at the type's default when the key is absent, which is null for
        /// the string maps.
        /// </summary>
        private void GetVal<TKey, TVal>(Dictionary<TKey, TVal> dictionary, TKey key, out TVal val)
        {
            lock (_syncObject)
            {
                dictionary.TryGetValue(key, out val);
            }
        }

        public void Update(LocalizationDto[] localizations, ImageDto[] images)
        {
            lock (_syncObject)
            {
                // Null or empty arrays are skipped, so a response that omits one kind leaves that
                // dictionary untouched.
                if (!localizations.IsNullOrEmpty())
                {
                    // If an id appears twice in one array, the later entry wins.
                    foreach (var localization in localizations)
                    {
                        UpdateVal(_localizationById, localization.Id, localization.Text);
                    }
                }

                if (!images.IsNullOrEmpty())
                {
                    foreach (var image in images)
                    {
                        UpdateVal(_imageBundleNameToId, image.Id, image.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts or overwrites, so Dictionary.Add never throws on a repeated key.
        /// </summary>
        private void UpdateVal<TKey, TVal>(Dictionary<TKey, TVal> dictionary, TKey key, TVal val)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary[key] = val;
            }
            else
            {
                dictionary.Add(key, val);
            }
        }

        public void Clear()
        {
            lock (_syncObject)
            {
                _localizationById.Clear();
                _imageBundleNameToId.Clear();
            }
        }
    }
}
