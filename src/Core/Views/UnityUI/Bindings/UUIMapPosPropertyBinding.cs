/*
 * Moves this object to the local position that GlobalMapHelper computes from the bound map
 * position and CellSize, then runs the base change handling.
 */
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.Base.Common.Misc;
using JetBrains.Annotations;

namespace Assets.Core.Views.UnityUI.Bindings
{
    [PublicAPI]
    public class UUIMapPosPropertyBinding: MapPosPropertyBindingBase
    {
        protected override void OnChange()
        {
            // The position is set before base.OnChange, so the base code sees the object already
            // moved.
            this.gameObject.transform.localPosition = GlobalMapHelper.MapPosToRealPos(Position.Value, CellSize);
            base.OnChange();
        }
    }
}
