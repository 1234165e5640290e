/*
 * Places this object at the world point that the map builder computes for the bound map position,
 * then lets the base class handle the change.
 */
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Mobile.Views.UnityUI.Controls.Map;

namespace Assets.Mobile.Views.UnityUI.Controls.Bindings
{
  public class UUITransferPositionBinding : MapPosPropertyBindingBase
  {
    public GlobalMapBuilder Builder;

    protected override void OnChange()
    {
      this.transform.localPosition = this.Builder.GetWorldPossition(this.Position.Value);
      base.OnChange();
    }
  }
}
