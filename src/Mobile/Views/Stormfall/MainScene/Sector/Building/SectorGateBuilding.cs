/*
 * Shows a gate building by loading a prefab through a ModuleLoader instead of an atlas sprite. The
 * prefab comes from a remote bundle when one exists for the name, or from a local resources path.
 * When a bundle exists but nothing is loaded yet and the default sprite has no bundle, Set first
 * loads the local default and keeps the wanted name. LoaderOnModuleLoaded then loads the bundled
 * version and destroys the placeholder once the new instance arrives. HSV tinting is forwarded to
 * an IHsvChangeable found in the loaded instance.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.Base.Common.Rendering;
using Assets.Core.Views.Base.Sound;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using UnityEngine;

namespace Assets.Mobile.Views.Stormfall.MainScene.Sector.Building
{
	public class SectorGateBuilding : SectorSlotImage
	{
		public ModuleLoader Loader;
        public string	LocalResourcesPath;

		/// <summary>
		/// A plain auto-property, so setting Depth stores the value without touching any sprite
		/// depth.
		/// </summary>
		public override int Depth { get; set; }

		private string		_currentName;
		private IHsvChangeable _hsvControl;
		private GameObject	_previousInstance;
		private string		_deferredSpriteName;

		protected override void Awake()
		{
			base.Awake();

			if (Loader)
			{
				Loader.ModuleLoaded += LoaderOnModuleLoaded;
			}
		}

		public override void Set( string spriteName, string path, SectorBuildingInfoContext.BuildingState state, string defaultSprName = "" )
		{
			if (!Loader)
			{
				return;
			}

			// The same name does not reload. This is why LoaderOnModuleLoaded clears _currentName
			// before a deferred Set.
			if (_currentName == spriteName)
			{
				return;
			}
			
			_currentName = spriteName;
			
			if ( Assets.Core.Views.Base.AppView.Bundles.CanGetBundleForGameObject(spriteName) )
            {
				if ( !_previousInstance && !Loader.Instance && !Assets.Core.Views.Base.AppView.Bundles.CanGetBundleForGameObject(defaultSprName) )
                {
                    //  Load a default gate image and swap it with the bundled asset once it's accessible
					Loader.LoadSource     = LoaderBase.LoadSources.LocalResource;
					Loader.BundleObjectName = LocalResourcesPath + defaultSprName;

					_deferredSpriteName = spriteName;
                }
                else
                {
                    Loader.LoadSource     = LoaderBase.LoadSources.RemoteBundle;
                    Loader.BundleObjectName = spriteName;
		        }
            }
			else if ( !string.IsNullOrEmpty(LocalResourcesPath) )
			{
				Loader.LoadSource     = LoaderBase.LoadSources.LocalResource;
				Loader.BundleObjectName = LocalResourcesPath + spriteName;
			}
			else
			{
				Debug.LogError("Failed to load Sector Gate object");
				return;
			}
			// The current instance is kept so it stays visible until the next load completes, when
			// LoaderOnModuleLoaded destroys it. Tinting stops until that load finds a new
			// IHsvChangeable.
			_hsvControl = null;
			_previousInstance = Loader.Instance;

			// Any load in progress is stopped before the new source and name are loaded.
			Loader.StopLoadOnDemand();
			Loader.LoadOnDemand(false);
		}

		private void LoaderOnModuleLoaded()
		{
			// Three cases: destroy the kept previous instance and take the tint control; start the
			// deferred bundled load with the placeholder as the previous instance; or, with
			// neither, just take the tint control.
			if (Loader.Instance)
            {
                //  Swap previous version with the resource being loaded
                if ( _previousInstance )
                {
                    Destroy(_previousInstance);
                    _previousInstance = null;
                }
                else if ( !string.IsNullOrEmpty(_deferredSpriteName) )
                {
                    _previousInstance   = Loader.Instance;
                    _currentName        = null;

                    // Set(string) reaches the overridden Set with an empty default name. Because
                    // _previousInstance is now set, that call takes the remote-bundle branch.
                    Set(_deferredSpriteName);
                    _deferredSpriteName = null;
                    return;
                }

				_hsvControl = Loader.Instance.GetComponentInChildren<IHsvChangeable>();
			}
		}

		public override void SetHsv( Vector3 from, Vector3 to, float duration, AnimationCurve curve )
		{
			if ( _hsvControl != null )
			{
				_hsvControl.SetHsv(from, to, duration, curve);
			}
		}

		public override void ResetHsv()
		{
			if ( _hsvControl != null )
			{
				_hsvControl.ResetHsv();
			}
		}
	}
}
