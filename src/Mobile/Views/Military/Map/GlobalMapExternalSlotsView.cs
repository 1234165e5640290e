/*
 * View binding GlobalMapExternalSlotsContext with no members of its own; all behavior comes from
 * BaseView.
 */
using Assets.Mobile.ViewModel.Military.Controls.MainScene.Map;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Military.Map
{
    public class GlobalMapExternalSlotsView : BaseView<GlobalMapExternalSlotsContext>
    {
    }
}
