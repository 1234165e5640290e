/*
 * Shows a building in a sector slot and keeps it in step with its context. Bind subscribes to the
 * context's building and state. Each building change runs UpdateBuilding, which either starts a
 * load through BuildingLoader or refreshes the instance it already holds. A load takes the model
 * from a remote bundle when one can supply it, and otherwise from a prefab in Resources.
 * BuildingLoaded picks up the loaded SectorBuildingControl when the loader raises ModuleLoaded.
 * The Slot renderer is hidden while an active building covers it, and clicks on the slot or the
 * building go to the context.
 */
using System.Collections.Generic;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using UnityEngine;
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Core.Views.Base.Common.Bindings.Commands;

namespace Assets.Mobile.Views.UnityUI.Controls.Sector
{
	public class UUISectorBuildingView : SectorBuildingDetailsView, IClick
	{
		/// <summary>
		/// Resources path with the object name filled in, so TypeId 12 with the default name format
		/// gives Prefabs/Buildings/b_12.
		/// </summary>
		public const string BuildingObjectPathInResources = "Prefabs/Buildings/{0}";
		public string BuildingObjectNameFormat = "b_{0}";

		// Attached objects
		public int SlotId;
		public Renderer Slot;
		public ModuleLoader BuildingLoader;

		private IClickHandler _slotHandler;
		private SectorBuildingControl _building;
		/// <summary>
		/// Type id of the building held in _building; a different id in the context makes
		/// UpdateBuilding drop the instance and load again.
		/// </summary>
		private int _buildingTypeId;
		private bool _buildingActive;
		/// <summary>
		/// Prefab cache shared by every instance and created on the first successful load. Names
		/// that fail to load are not stored, so they are retried on each attempt.
		/// </summary>
		private static Dictionary<string, GameObject> LoadedPrefabs;

		public SectorBuildingControl Building
		{
			get { return _building; }
		}

		protected override void Awake()
		{
			base.Awake();
			// Subscribed before the early return below, so a finished load reaches BuildingLoaded
			// even when no slot is set.
			BuildingLoader.ModuleLoaded += BuildingLoaded;

			if (!Slot)
				return;

			_slotHandler = Slot.GetComponent(typeof(IClickHandler)) as IClickHandler;

			if (_slotHandler != null)
				_slotHandler.Clicked += Click;

			UpdateDetailsDragCamera();
		}

		protected override void OnParentViewChanged()
		{
			base.OnParentViewChanged();
			UpdateDetailsDragCamera();
		}

		protected override void UpdateView()
		{
			// Unbinding before the base update removes the handlers from the old context, and Bind
			// then attaches them to whatever Context is set afterwards.
			Unbind();
			base.UpdateView();
			Bind();
		}

		protected override void UpdateDetailsView()
		{
			
		}

		protected void Bind()
		{
			if (Context == null)
				return;

			Context.Building.OnChange += UpdateBuilding;
			Context.State.OnChange += BuildingStateChanged;

			UpdateBuilding();
		}

		protected void Unbind()
		{
			if (Context == null)
				return;

			Context.Building.OnChange -= UpdateBuilding;
			Context.State.OnChange -= BuildingStateChanged;
		}

		private void UpdateBuilding()
		{
			if (BuildingLoader && BuildingLoader.Stub)
				BuildingLoader.Stub.SetActive(false);

			_buildingActive = Context != null && Context.Building.Value != null;

			// A change of building type discards the held instance and clears the loader's
			// template and bundle name, so TryStartBuildingLoad chooses a new source.
			if (_building && _buildingActive && _buildingTypeId != Context.Building.Value.TypeId)
			{
				_building = null;

				BuildingLoader.ModuleTemplate = null;
				BuildingLoader.BundleObjectName = null;
			}

			if (_building != null)
				_building.gameObject.SetActive(_buildingActive);

			// Once a load has started, the rest of the refresh waits for BuildingLoaded.
			if (!_building && (TryStartBuildingLoad()))
				return;

			if (_building == null)
				return;

			if (Slot)
				Slot.gameObject.SetActive(!_buildingActive || !_building.IsBuildingActive);

			BuildingLoaded();
		}


		/// <summary>
		/// Returns true only when a load was requested. False means there is no loader, no
		/// building, a load already running, or a prefab that could not be found. A source is
		/// chosen only when the loader has neither a template nor a bundle name, so a repeat call
		/// reuses the earlier choice.
		/// </summary>
		private bool TryStartBuildingLoad()
		{
			if (!BuildingLoader)
				return false;

			if (!_buildingActive)
			{
				BuildingLoader.StopLoadOnDemand();
				return false;
			}

			if (BuildingLoader.IsLoading)
				return false;

			if (!BuildingLoader.ModuleTemplate && string.IsNullOrEmpty(BuildingLoader.BundleObjectName))
			{
				SectorBuildingInfoContext.SectorBuildingInfo building = Context.Building.Value;

				string buildingObjectName = string.Format(BuildingObjectNameFormat, building.TypeId);

				if (AppView.Bundles != null && AppView.Bundles.CanGetBundleForGameObject(buildingObjectName))
				{
					BuildingLoader.LoadSource = LoaderBase.LoadSources.RemoteBundle;
					BuildingLoader.BundleObjectName = buildingObjectName;
					
					// The stub is shown while the bundle loads and is hidden again by
					// BuildingLoaded or the next UpdateBuilding.
					if (BuildingLoader && BuildingLoader.Stub)
						BuildingLoader.Stub.SetActive(true);
				}
				else
				{
					GameObject template = null;

					if (LoadedPrefabs == null || !LoadedPrefabs.TryGetValue(buildingObjectName, out template))
					{
						template = Resources.Load<GameObject>(string.Format(BuildingObjectPathInResources, buildingObjectName));

						if (template)
						{
							if (LoadedPrefabs == null)
								LoadedPrefabs = new Dictionary<string, GameObject>();

							LoadedPrefabs[buildingObjectName] = template;
						}
					}

					BuildingLoader.LoadSource = LoaderBase.LoadSources.LocalPrefab;

					if (template)
						BuildingLoader.ModuleTemplate = template;
					else
					{
						Debug.LogError("Failed to load building = " + buildingObjectName, this);
						return false;
					}
				}
			}

			BuildingLoader.LoadOnDemand(true);

			return true;
		}

		private void BuildingLoaded()
		{
			// Only the first call after a load takes this branch; later calls skip to the refresh
			// below and reuse the held control.
			if (!_building)
			{
				_building = BuildingLoader.Instance.GetComponent<SectorBuildingControl>();

				if (!_building)
				{
					Debug.LogError("SectorBuildingControl not found: " + BuildingLoader.Instance.name);
					return;
				}

				_building.Clicked += Click;
				_building.EnableAnimation(ParentView.AnimationEnabled);

				// The building's own details panel is used only when the view has none yet.
				if (Details == null)
				{
					Details = _building.Details;

					if (Details != null && !Details.gameObject.activeSelf)
						Details.gameObject.SetActive(true);
				}

				_buildingTypeId = Context.Building.Value.TypeId;
			}

			// The slot stays visible unless the context has a building and the control reports it
			// active.
			if (Slot)
				Slot.gameObject.SetActive(!(_buildingActive && _building.IsBuildingActive));

			if (BuildingLoader && BuildingLoader.Stub)
				BuildingLoader.Stub.SetActive(false);

			BuildingChanged();
			UpdateDetailsDragCamera();
		}

		private void BuildingChanged()
		{
			if (Context.Building.Value == null || _building == null)
				return;

			_building.Set(Context.Building.Value.Level, Context.Building.Value.InitState);

			if (Slot)
				Slot.gameObject.SetActive(!_building.IsBuildingActive);
		}

		private void BuildingStateChanged()
		{
			if (_building)
				_building.SetState(Context.State.Value);
		}

		public void Click()
		{
			if (Context != null)
				Context.Click();
		}
	}
}
