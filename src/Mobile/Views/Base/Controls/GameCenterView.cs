/*
 * A view bound to a GameCenterServiceContext, with no added behaviour.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.Views.Base.Controls
{
    public class GameCenterView : BaseView<GameCenterServiceContext>
    {
        
    }
}
