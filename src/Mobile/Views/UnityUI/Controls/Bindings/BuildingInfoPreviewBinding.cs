/*
 * Drives a building preview from two bound values, a level at Path and a state at the extra State
 * path, and feeds them into the building control of a module that the loader brings in separately.
 * Changes to either property and the loader's ModuleLoaded event all lead to SetupBuildingControl.
 * That method waits until the loaded control and both properties exist, so the preview updates no
 * matter which of them arrives last. After each update the camera configurator is pointed at the
 * loaded instance again.
 */
using System;
using System.Collections.Generic;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building;

namespace Assets.Mobile.Views.UnityUI.Controls.Bindings
{
  public class BuildingInfoPreviewBinding : Binding
  {
    public BuildingPreviewCameraConfigurator Configurator;
    public BindingPath State;
    public ModuleLoader Loader;
    public List<SectorBuildingInfoContext.BuildingState> DisabledStates;
    private Property<int> _level;
    private Property<SectorBuildingInfoContext.BuildingState> _state;
    private SectorBuildingControl _buildingControl;

    /// <summary>
    /// Loader and Configurator are required inspector references, and a missing one throws during
    /// Awake instead of failing later inside a callback.
    /// </summary>
    protected override void OnAwake()
    {
      if (Loader == null)
        throw new ArgumentException("BuildingInfoPreviewBinding. Loader is null.");
      if (Configurator == null)
        throw new ArgumentException("BuildingInfoPreviewBinding. Configurator is null.");
    }

    protected override void RegisterPaths()
    {
      base.RegisterPaths();
      // Registers State next to the base Path so that Bind can resolve both.
      this.RegisterPath(ref this.State);
    }

    protected override void Bind()
    {
      this._level = this.FindProperty<int>(this.Path);
      if (this._level != null)
        this._level.OnChange += new Action(this.SetupBuildingControl);
      this._state = this.FindProperty<SectorBuildingInfoContext.BuildingState>(this.State);
      if (this._state != null)
        this._state.OnChange += new Action(this.SetupBuildingControl);
      if (this.Loader == null)
        return;
      this.Loader.ModuleLoaded += new Action(this.BuildingLoaded);
    }

    protected override void Unbind()
    {
      // Removing a newly created Action still detaches the handler, because delegates compare
      // equal by target and method.
      if (this._level != null)
        this._level.OnChange -= new Action(this.SetupBuildingControl);
      if (this._state != null)
        this._state.OnChange -= new Action(this.SetupBuildingControl);
      if (!(this.Loader != null))
        return;
      this.Loader.ModuleLoaded -= new Action(this.BuildingLoaded);
    }

    private void BuildingLoaded()
    {
      if (this.Loader.Instance == null)
        return;
      this._buildingControl = this.Loader.Instance.GetComponent<SectorBuildingControl>();
      // The loaded building's details object is hidden in the preview.
      if (this._buildingControl.Details)
        this._buildingControl.Details.gameObject.SetActive(false);
      this.SetupBuildingControl();
    }

    private void SetupBuildingControl()
    {
      if (this._buildingControl == null || this._level == null || this._state == null)
        return;
      // States listed in DisabledStates are shown as Normal, so the building control never receives
      // those states.
      SectorBuildingInfoContext.BuildingState state = this.DisabledStates.Contains(this._state.Value) ? SectorBuildingInfoContext.BuildingState.Normal : this._state.Value;
      this._buildingControl.Set(this._level.Value, state);
      // This call follows every Set, so the camera holder is placed again from whichever children
      // are active at that moment.
      this.Configurator.ProcessLoadedBuilding(this.Loader.Instance);
    }
  }
}
