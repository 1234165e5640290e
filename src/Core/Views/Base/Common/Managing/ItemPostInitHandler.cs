/*
 * Runs InitItem on every item a provider already has, and on each item it reports later through
 * ItemPostInit while this component is enabled.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Managing
{
    public abstract class ItemPostInitHandler : MonoBehaviour
    {
        private IItemPostInitProvider _provider;

        protected abstract void InitItem(GameObject go);

        protected void Awake()
        {
            // The provider is resolved once in Awake. By default it is an IItemPostInitProvider on
            // the same GameObject, and without one the handler does nothing.
            _provider = GetProvider();
        }

        protected void OnEnable()
        {
            if (_provider != null)
            {
                // Each enable re-runs InitItem on the existing objects, so InitItem must tolerate
                // repeat calls for the same item.
                foreach (var existingObject in _provider.GetExistingObjects())
                {
                    InitItem(existingObject);
                }

                _provider.ItemPostInit += InitItem;
            }
        }

        protected void OnDisable()
        {
            if (_provider != null)
            {
                _provider.ItemPostInit -= InitItem;
            }
        }

        protected virtual IItemPostInitProvider GetProvider()
        {
            return GetComponent<IItemPostInitProvider>();
        }
    }
}
