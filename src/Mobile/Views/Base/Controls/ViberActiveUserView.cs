/*
 * A BaseView bound to ViberActiveUserContext that adds no behaviour.
 */
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.Views.Base.Controls
{
    public class ViberActiveUserView : Core.Views.Base.Common.BaseView<ViberActiveUserContext>
    {
    }
}
