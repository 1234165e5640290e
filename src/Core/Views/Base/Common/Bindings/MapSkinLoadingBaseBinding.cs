using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base.Common.Managing;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings
{
    /// <summary>
    /// Shows the map skin named by the bound text: the skin prefab is loaded from the bundles once,
    /// instantiated under this object and kept, and switching skins only swaps which instance is
    /// active. Subclasses adapt each shown skin in SetCurrentSkin and AddHsvHandler.
    /// </summary>
    public abstract class MapSkinLoadingBaseBinding : TextBinding
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool RiseLoadPriority;

        public class SkinItem
        {
            public string Name;
            public GameObject Object;
        }

        private readonly Dictionary<string, SkinItem> _items = new Dictionary<string, SkinItem>();
        private string _waitingBundleObject;

        /// <summary>
        /// The skin shown now; null until the first one has loaded.
        /// </summary>
        protected SkinItem CurrentItem { get; private set; }

        protected override void ApplyNewValue(string newValue)
        {
            // A load still pending for an earlier value is dropped first, so it cannot show a skin
            // that is no longer wanted. An empty value keeps the current skin shown.
            StopWaitForLoad();
            if (string.IsNullOrEmpty(newValue))
                return;

            SkinItem item;
            // A skin already instantiated is shown again and never loaded twice.
            if (_items.TryGetValue(newValue, out item))
            {
                Show(item);
                return;
            }

            if (AppView.Bundles == null || !AppView.Bundles.CanGetBundleForGameObject(newValue))
            {
                Log.Error(string.Format("MapSkinLoadingBinding: Bundle for object {0} does not exist", newValue), null, gameObject);
                return;
            }

            // Set before the request because OnLoaded takes the skin name from this field, whether
            // the load ends later or is handled right below.
            _waitingBundleObject = newValue;
            var loaded = AppView.Bundles.GetOrWaitGameObject(newValue, RiseLoadPriority, OnLoaded);
            // A template that is ready at once is shown here; otherwise OnLoaded runs when the
            // load ends.
            if (loaded)
                OnLoaded(loaded);
        }

        protected override void OnDestroyed()
        {
            StopWaitForLoad();
        }

        private void StopWaitForLoad()
        {
            if (!string.IsNullOrEmpty(_waitingBundleObject) && AppView.Bundles != null)
                AppView.Bundles.UnsubscribeLoadingGameObject(_waitingBundleObject, OnLoaded);
            _waitingBundleObject = null;
        }

        private void OnLoaded(GameObject template)
        {
            // The field is cleared first, so a second call for the same wait does nothing.
            var name = _waitingBundleObject;
            _waitingBundleObject = null;
            if (string.IsNullOrEmpty(name) || !template)
                return;

            var item = new SkinItem { Name = name, Object = gameObject.AddChild(template) };
            _items[name] = item;
            Show(item);
        }

        private void Show(SkinItem item)
        {
            // The previous skin is only deactivated, not destroyed, so switching back costs no
            // load.
            if (CurrentItem != null && CurrentItem != item && CurrentItem.Object)
                CurrentItem.Object.SetActive(false);

            CurrentItem = item;
            item.Object.SetActive(true);
            // Subclasses adapt the skin after it has been activated.
            SetCurrentSkin(item.Object);
            AddHsvHandler();
        }

        protected abstract void SetCurrentSkin(GameObject target);

        protected abstract void AddHsvHandler();
    }
}
