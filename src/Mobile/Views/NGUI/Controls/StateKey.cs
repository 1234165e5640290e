/*
 * Non-generic, serializable StateKey over session chest states, used by
 * PresentAnimationStateSetter.
 */
using System;
using Assets.Core.Views.Base.Common.Animations;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;

namespace Assets.Mobile.Views.NGUI.Controls
{
	[Serializable]
	public class StateKey : StateKey<SessionChestLoyaltyIconContext.SessionChestState>
	{
	}
}
