/*
 * Keeps the main scene's shared references to the go-home button, the global map view and the
 * sector manager, and raises an event whenever one is assigned. Each setter stores the value first
 * and then raises its matching event, so a handler that reads the property already sees the new
 * value. Each getter runs the stored value through IsNullOrDestroyed and returns null when that
 * check reports true.
 */
namespace Assets.Mobile.Views.Base.Controls.MainScene
{
    using System;
    using Assets.Mobile.Views.Base.Controls.MainScene.Map;
    using Assets.Mobile.Views.Base.Controls.MainScene.Sector;
    using UnityEngine;
    using Object = UnityEngine.Object;

    public class MainSceneModulesManager
    {
        private GlobalMapGoHomeButtonBase _globalMapGoHomeButtonBase;
        private IGlobalMapView _map;

        private ISectorManager _sector;

        public event Action OnMapNavigationChanged;

        public event Action OnMapChanged;

        public event Action OnSectorChanged;

        public GlobalMapGoHomeButtonBase GoHomeButton
        {
            get
            {
                return IsNullOrDestroyed(_globalMapGoHomeButtonBase) ? null : _globalMapGoHomeButtonBase;
            }
            set
            {
                _globalMapGoHomeButtonBase = value;
                // Raised on every assignment, including null or the same button again; the setter
                // makes no change check.
                if (OnMapNavigationChanged != null)
                {
                    OnMapNavigationChanged();
                }
            }
        }

        public IGlobalMapView Map
        {
            get
            {
                return IsNullOrDestroyed(_map) ? (IGlobalMapView)null : _map;
            }
            set
            {
                _map = value;
                if (OnMapChanged != null)
                {
                    OnMapChanged();
                }
            }
        }

        public ISectorManager Sector
        {
            get
            {
                return IsNullOrDestroyed(_sector) ? (ISectorManager)null : _sector;
            }
            set
            {
                _sector = value;
                if (OnSectorChanged != null)
                {
                    OnSectorChanged();
                }
            }
        }

        /// <summary>
        /// Returns true for a null reference and false for any non-null value that is not a
        /// MonoBehaviour; for a MonoBehaviour the result comes from Unity's overloaded comparisons
        /// against null.
        /// </summary>
        private static bool IsNullOrDestroyed(object component)
        {
            if (component == null)
                return true;
            var mb = component as MonoBehaviour;
            // ReSharper disable once RedundantCast
            return mb != null && component.Equals((MonoBehaviour)null);
        }
    }
}
