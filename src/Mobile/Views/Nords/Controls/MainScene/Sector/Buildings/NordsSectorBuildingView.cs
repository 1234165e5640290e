/*
 * Shows one building slot of a sector. When the bound context holds a building, it loads that
 * building's prefab through a ModuleLoader and hides the empty slot sprite; when it holds none,
 * the slot sprite is shown. The prefab comes from a remote bundle when the bundle service can
 * supply the object name, and otherwise from Resources through a static cache. UpdateView swaps
 * change handlers on the context's Building and State and on the parent sector's Race, and
 * UpdateBuilding then decides whether to reuse, discard or start loading the building control.
 * BuildingLoaded runs either directly or from the loader's ModuleLoaded event; it wires the
 * control's click, drag camera and animation, then pushes level, init state and race into it.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Static.Data;
using UnityEngine;
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Mobile.ViewModel.Nords.Controls.MainScene.Sector;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building;
using JetBrains.Annotations;

namespace Assets.Mobile.Views.Nords.Controls.MainScene.Sector.Buildings
{
	public class NordsSectorBuildingView : SectorBuildingDetailsView
	{
		/// <summary>
		/// Resources path format whose {0} receives the object name built from
		/// BuildingObjectNameFormat, so type 7 with both default formats gives
		/// Prefabs/Buildings/b_7.
		/// </summary>
		public const string BuildingObjectPathInResources = "Prefabs/Buildings/{0}";

		public int SlotId;

		public SpriteRenderer Slot;
		public ModuleLoader BuildingLoader;

		private IPressHandler _slotHandler;
		private NordsSectorBuildingControl _building;
		/// <summary>
		/// Type id the current _building was created for; UpdateBuilding compares it with the
		/// context to decide whether the loaded control must be dropped.
		/// </summary>
		private int _buildingTypeId;
		private bool _buildingActive;

		/// <summary>
		/// Shared by every instance and keyed by object name, created on the first successful
		/// Resources load. Failed loads are not stored, so they are tried again on each call.
		/// </summary>
		private static Dictionary<string, GameObject> LoadedPrefabs;
		private NordsSectorView _parentSectorView;

		public string BuildingObjectNameFormat = "b_{0}";

		public NordsSectorBuildingControl Building { get { return _building; } }

		protected override void Awake()
		{
			base.Awake();

			// Subscribed once here so loads started later by TryStartBuildingLoad reach
			// BuildingLoaded when they complete.
			BuildingLoader.ModuleLoaded += BuildingLoaded;

			if (Slot)
			{
				_slotHandler = Slot.GetComponent(typeof(IPressHandler)) as IPressHandler;

				if (_slotHandler != null)
				{
					_slotHandler.Clicked += OnClick;
				}

				UpdateDragHandlerCamera();
				UpdateDetailsDragCamera();
			}
		}

		protected override void OnParentViewChanged()
		{
			base.OnParentViewChanged();

			UpdateDragHandlerCamera();
			UpdateDetailsDragCamera();
		}

		protected override void UpdateView()
		{
			// Handlers are removed before the base update and added again after it, so repeated
			// updates leave exactly one subscription per event.
			Unbind();

			base.UpdateView();

			Bind();
		}

		/// <summary>
		/// Overridden with no body, so no base details update runs for this view; the details
		/// component is taken from the loaded building in BuildingLoaded.
		/// </summary>
		protected override void UpdateDetailsView()
		{
		}

		protected void Bind()
		{
			if (Context == null) return;
			
			Context.Building.OnChange += UpdateBuilding;
			Context.State.OnChange += BuildingStateChanged;

			_parentSectorView = ParentView as NordsSectorView;
			if (_parentSectorView != null)
			{
				// Race handlers added here are removed again in Unbind.
				_parentSectorView.Context.Race.OnChange += BuildingChanged;
			}

			UpdateBuilding();
		}

		protected void Unbind()
		{
			// The race handler is removed before the Context check because it was attached to the
			// parent sector's context, not to this view's.
			if (_parentSectorView != null)
			{
				_parentSectorView.Context.Race.OnChange -= BuildingChanged;
			}

			if (Context == null) return;
			
			Context.Building.OnChange -= UpdateBuilding;
			Context.State.OnChange -= BuildingStateChanged;
		}

		private void UpdateBuilding()
		{
			if (BuildingLoader && BuildingLoader.Stub) BuildingLoader.Stub.SetActive(false);
			
			// Active only with a context that has a building value; this flag drives the slot
			// sprite, the control's visibility and whether a load may start.
			_buildingActive = Context != null && Context.Building.Value != null;

			// A control loaded for another type is dropped and the loader's template and bundle
			// name cleared, so TryStartBuildingLoad chooses a fresh source; e.g. type 3 loaded and
			// context now type 5 leads to loading b_5.
			if (_building && _buildingActive && _buildingTypeId != Context.Building.Value.TypeId)
			{
				_building = null;
				BuildingLoader.ModuleTemplate = null;
				BuildingLoader.BundleObjectName = null;
			}

			if (_building)
			{
				_building.gameObject.SetActive(_buildingActive);
			}

			// When a load has just started, the remaining setup waits for ModuleLoaded to call
			// BuildingLoaded.
			if (!_building && TryStartBuildingLoad())
			{
				return;
			}

			// Still no control: there is no loader, no building, a load already running, or the
			// prefab was not found.
			if (!_building)
			{
				return;
			}

			if (Slot)
			{
				Slot.gameObject.SetActive(!_buildingActive);
			}

			BuildingLoaded();
		}

		private bool TryStartBuildingLoad()
		{
			// Returns true only when LoadOnDemand was called; every early exit returns false.
			if (!BuildingLoader) return false;

			if (!_buildingActive)
			{
				// With no building, any pending on-demand load is cancelled.
				BuildingLoader.StopLoadOnDemand();
				return false;
			}

			if (BuildingLoader.IsLoading) return false;

			// The source is chosen only when neither a template nor a bundle name is set; values
			// left from an earlier call are reused as they are.
			if (!BuildingLoader.ModuleTemplate && string.IsNullOrEmpty(BuildingLoader.BundleObjectName))
			{
				SectorBuildingInfoContext.SectorBuildingInfo buildingInfo = Context.Building.Value;
				var buildingObjName = string.Format(BuildingObjectNameFormat, buildingInfo.TypeId);

				if (Core.Views.Base.AppView.Bundles != null && Core.Views.Base.AppView.Bundles.CanGetBundleForGameObject(buildingObjName))
				{
					BuildingLoader.LoadSource = LoaderBase.LoadSources.RemoteBundle;
					BuildingLoader.BundleObjectName = buildingObjName;
					// The stub stays visible while the remote bundle loads and is hidden again in
					// BuildingLoaded or at the start of UpdateBuilding.
					if (BuildingLoader && BuildingLoader.Stub) BuildingLoader.Stub.SetActive(true);
				}
				else
				{
					GameObject tempPrefab;
					if (LoadedPrefabs == null || !LoadedPrefabs.TryGetValue(buildingObjName, out tempPrefab))
					{
						tempPrefab = Resources.Load<GameObject>(string.Format(BuildingObjectPathInResources, buildingObjName));
						
						if (tempPrefab)
						{
							if (LoadedPrefabs == null) LoadedPrefabs = new Dictionary<string, GameObject>();
							LoadedPrefabs[buildingObjName] = tempPrefab;
						}
					}

					BuildingLoader.LoadSource = LoaderBase.LoadSources.LocalPrefab;

					if (tempPrefab)
					{
						BuildingLoader.ModuleTemplate = tempPrefab;
					}
					else
					{
						Debug.LogError("Failed to load building = " + buildingObjName, this);
						return false;
					}
				}
			}
			
			BuildingLoader.LoadOnDemand(true);

			return true;
		}

		private void BuildingLoaded()
		{
			// One-time setup runs only for a newly loaded instance; later calls just refresh the
			// slot, stub and building data.
			if (!_building)
			{
				_building = BuildingLoader.Instance.GetComponent<NordsSectorBuildingControl>();
				_building.Clicked += OnClick;
				_building.SetDragCamera(ParentView.DragCamera);
				_building.EnableAnimation(ParentView.AnimationEnabled);

				// A details component already assigned is kept; the building's own one is used
				// only when none exists.
				if (DetailsComponent == null)
					DetailsComponent = _building.DetailsComponent;

				// Recorded so UpdateBuilding can notice a later type change.
				_buildingTypeId = Context.Building.Value.TypeId;
			}

			if (Slot)
			{
				Slot.gameObject.SetActive(!_buildingActive);
			}

			if (BuildingLoader && BuildingLoader.Stub)
			{
				BuildingLoader.Stub.SetActive(false);
			}

			BuildingChanged();
			UpdateDetailsDragCamera();
		}
	
		private void BuildingChanged()
		{
			// Also the parent sector's Race change handler, so it must tolerate a missing control
			// or an empty building value.
			if (!_building || Context.Building.Value == null)
				return;

			_building.Set(Context.Building.Value.Level, Context.Building.Value.InitState, (Race)_parentSectorView.Context.Race.Value);
		}

		private void BuildingStateChanged()
		{
			if (_building)
			{
				_building.SetState(Context.State.Value);
			}
		}

		protected void OnClick()
		{
			if (Context != null)
			{
				Context.Click();
			}
		}

		private void UpdateDragHandlerCamera()
		{
			if (ParentView == null) return;
			
			var dragHandler = _slotHandler as NGUI.Extensions.Buttons.DragHandler;
			if (dragHandler != null)
			{
				dragHandler.DragCamera = ParentView.DragCamera;
			}
		}
	}
}
