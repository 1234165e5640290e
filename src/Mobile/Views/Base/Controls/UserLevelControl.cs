/*
 * A BaseView bound to UserLevelControlContext that adds no behaviour.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.Views.Base.Controls
{
    public class UserLevelControl : BaseView<UserLevelControlContext>
    {
    }
}
