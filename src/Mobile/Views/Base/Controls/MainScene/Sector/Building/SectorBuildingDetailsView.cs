/*
 * Hosts the details child of a sector building. Its context must be a SectorBuildingContext.
 * Whenever that context or its inner variable context changes, UpdateView rebuilds the details
 * object from the parent's template list, indexed by the context type, and destroys the previous
 * one. Subclasses react through OnDetailsRemoving and OnDetailsAdded.
 */
using System;
using System.Collections.ObjectModel;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building
{
  public class SectorBuildingDetailsView : SectorBuildingDataContext
  {
    public bool IgnoreViewUpdating;
    public UnityEngine.MonoBehaviour Details;

    public ISectorBuildingDetailsComponent DetailsComponent { get; protected set; }
    public SectorBuildingContext BaseContext { get; private set; }

    /// <summary>
    /// Hides the base Context and returns the value held by the building context's variable
    /// context, or null when no building context is set.
    /// </summary>
    protected new SectorBuildingInfoContext Context
    {
      get { return this.BaseContext != null ? this.BaseContext.Context.Value : null; }
    }

    private SectorBuildingContext.SectorBuildingContextType? _contextType;

    private VariableContext _prevContext;
    private bool _detailsIsStatic;


    protected virtual void Awake()
    {
      // True when a DetailsComponent already exists at Awake, so the first UpdateView raises
      // OnDetailsAdded for it although it was not created there.
      this._detailsIsStatic = this.DetailsComponent != null;
    }

    protected virtual void OnDestroy()
    {
      // Clearing BaseContext first makes the resubscribe call only drop the OnChange handler.
      this.BaseContext = null;
      this.ResubscribeVariableContext();
    }

    protected sealed override void OnContextChanged()
    {
      this.BaseContext = base.Context as SectorBuildingContext;
      if (this.BaseContext == null)
      {
        throw new ArgumentException();
      }

      this.UpdateView();
    }

    protected override void OnParentViewChanged()
    {
      this.UpdateDetailsDragCamera();
    }

    protected void UpdateDetailsDragCamera()
    {
      if (this.DetailsComponent != null)
      {
        this.DetailsComponent.UpdateDragCamera(this.ParentView.DragCamera);
      }
    }

    protected virtual void UpdateView()
    {
      // Resubscribing on every run follows BaseContext.Context when it is replaced by another
      // VariableContext.
      this.ResubscribeVariableContext();

      var oldDetailsComponent = this.DetailsComponent;
      if (!this.IgnoreViewUpdating)
      {
        this.UpdateDetailsView();
      }

      // OnDetailsAdded fires once for a pre-existing component, and afterwards only when a new
      // non-null component replaced the previous one.
      if (this._detailsIsStatic || this.DetailsComponent != null && oldDetailsComponent != this.DetailsComponent)
      {
        this._detailsIsStatic = false;
        this.OnDetailsAdded();
      }
    }

    private void ResubscribeVariableContext()
    {
      if (this._prevContext != null)
      {
        this._prevContext.OnChange -= UpdateView;
        this._prevContext = null;
      }

      // With IgnoreViewUpdating set nothing is subscribed, so inner value changes no longer rerun
      // UpdateView.
      if (this.IgnoreViewUpdating || this.BaseContext == null || this.BaseContext.Context == null)
      {
        return;
      }

      this._prevContext = this.BaseContext.Context;
      this._prevContext.OnChange += UpdateView;
    }

    protected virtual void UpdateDetailsView()
    {
      if (this.ParentView == null)
      {
        return;
      }

      ReadOnlyCollection<GameObject> templates = this.ParentView.BuildingDetailsTemplates;
      if (templates == null || templates.Count == 0)
      {
        return;
      }

      var newContextType = this.BaseContext != null ? (SectorBuildingContext.SectorBuildingContextType?) this.BaseContext.ContextType : null;
      // The details object is kept while the context type is unchanged, null included.
      if (newContextType == this._contextType)
      {
        return;
      }

      if (this.DetailsComponent != null)
      {
        this.OnDetailsRemoving();
        Destroy(this.DetailsComponent.GetGameObject());
      }

      this.DetailsComponent = null;
      this.ResetBindingsCache();

      // The type is stored before the range check, so an out-of-range id is not retried until the
      // type changes.
      this._contextType = newContextType;

      if (!this._contextType.HasValue)
      {
        return;
      }

      // The type's numeric value selects the template: id 2 uses BuildingDetailsTemplates[2]. A
      // value outside 0 to Count-1 logs a warning and leaves no details.
      int contextTypeId = (int) this._contextType.Value;

      if (contextTypeId < 0 || contextTypeId >= templates.Count)
      {
        Debug.LogWarning("SBV: Current context's type id is out of range");
        return;
      }

      var detailsTemplate = this.ParentView.BuildingDetailsTemplates[contextTypeId];
      var newComponent = this.gameObject.AddChild(detailsTemplate);
      if (newComponent == null)
      {
        Debug.LogError("SBV: Failed to instantiate details component");
        return;
      }

      this.DetailsComponent = newComponent.GetComponent(typeof(ISectorBuildingDetailsComponent)) as ISectorBuildingDetailsComponent;
      this.UpdateDetailsDragCamera();

      // The cache is flagged after both removal and creation, so UpdateBindingsOnContextUpdate
      // reports true afterwards.
      this.ResetBindingsCache();
    }

    protected virtual void OnDetailsRemoving()
    {
    }

    protected virtual void OnDetailsAdded()
    {
    }
  }
}
