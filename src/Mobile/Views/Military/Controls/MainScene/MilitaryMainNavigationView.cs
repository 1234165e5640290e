/*
 * Binds to MilitaryMainNavigationContext and adds no behaviour of its own.
 */
using Assets.Mobile.ViewModel.Military.Controls.MainScene;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Military.Controls.MainScene
{
    public class MilitaryMainNavigationView: BaseView<MilitaryMainNavigationContext>
    {
    }
}
