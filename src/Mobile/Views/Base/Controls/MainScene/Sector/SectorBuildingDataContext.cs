/*
 * Data context for sector building views that also records the owning ISectorManager. SetContext
 * first stores a non-null new parent. On a context change it calls OnContextChanged before
 * UpdateContext, and it raises OnParentViewChanged last, so handlers already see the new parent.
 * ResetBindingsCache makes UpdateBindingsOnContextUpdate true until EnableContext clears it.
 */
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Sector {
  public class SectorBuildingDataContext : VariableDataContext {
    public ISectorManager ParentView { get; private set; }

    private bool _resetBindings;

    protected override bool UpdateBindingsOnContextUpdate {
      get { return this._resetBindings; }
    }

    public void SetContext(IContext context, ISectorManager parentView) {
      bool parentViewChanged = false;
      if (parentView != null && this.ParentView != parentView) {
        this.ParentView = parentView;
        parentViewChanged = true;
      }

      if (this.Context != context) {
        this.Context = context;
        this.OnContextChanged();
        this.UpdateContext();
      }

      if (parentViewChanged) {
        this.OnParentViewChanged();
      }
    }

    protected virtual void OnContextChanged() {}

    protected virtual void OnParentViewChanged() {}

    protected void ResetBindingsCache() {
      this._resetBindings = true;
    }

    protected override void EnableContext() {
      base.EnableContext();
      this._resetBindings = false;
    }
  }
}
