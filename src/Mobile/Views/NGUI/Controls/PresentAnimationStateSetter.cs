/*
 * Animation state setter keyed by session chest state, using this namespace's StateKey.
 */
using Assets.Core.Views.Base.Common.Animations;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;

namespace Assets.Mobile.Views.NGUI.Controls
{
	public class PresentAnimationStateSetter : AnimationStateSetter<SessionChestLoyaltyIconContext.SessionChestState, StateKey>
	{
	}
}
