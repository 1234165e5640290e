/*
 * View for a MapPosContext; all of its behavior comes from BaseView.
 */
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.NGUI.Controls
{
    public class MapPosView : BaseView<MapPosContext>
    {
    }
}
