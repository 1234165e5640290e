/*
 * Drives a popup that counts down to the next Viber invitation. Refresh turns on the subscriber's
 * normalized updates only while CurrentState has a next-invitation time, and closes the popup
 * otherwise. Each normalized pass recomputes the remaining time against the user's normalized
 * clock. The stub context below accepts any class state and has an empty Set.
 */
namespace Assets.Mobile.ViewModel.Base.Popups
{
	public class ViberInvitationAlertPopupContext : global::Assets.Core.ViewModel.Common.Contextes.PopupContextRefreshable<global::Assets.Core.Model.Common.SocialInteraction.Viber.ViberNote>
	{
		public readonly global::Assets.Core.ViewModel.Common.Contextes.Core.StringProperty Time = new global::Assets.Core.ViewModel.Common.Contextes.Core.StringProperty();

		public ViberInvitationAlertPopupContext()
			: base()
		{
		}

		protected override void Refresh(global::Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			if (this.@CurrentState.NextInvitationAvaliable.HasValue)
			{
				this.@Subscriber.@EnableOnNormalized();
			}
			else
			{
				this.@Close(true);
			}
		}
		protected override void RefreshOnNormalized(global::Assets.Core.Model.Gameplay.UserReadGuard user)
		{
			if (!this.@CurrentState.NextInvitationAvaliable.HasValue)
			{
				this.@Close(true);
				return;
			}

			var time = this.@CurrentState.NextInvitationAvaliable.Value - user.@Normalization.Time;
			// A zero or negative span means the invitation time has been reached. Normalized
			// updates are switched off before closing, so this pass is the last one.
			if (time.@TotalSeconds <= 0)
			{
				this.@Subscriber.@DisableOnNormalized();
				this.@Close(true);
			}

			this.@Time.Set(global::Assets.Core.ViewModel.Common.Misc.FormatHelper.@GetDateTimeString(time, Assets.Core.ViewModel.Common.Misc.DateFormatModes.Full, false, false, false, false));
		}

		public void OnClose()
		{
			this.@Close(false);
		}
	}
}
namespace Assets.Mobile.ViewModel.Base.Popups
{
	public class WizardPopupContextStub<TWizardPopupContext> : global::Assets.Core.ViewModel.Common.Contextes.PopupContext<TWizardPopupContext> where TWizardPopupContext : class
	{
		public WizardPopupContextStub()
			: base()
		{
		}

		protected override void Set()
		{
		}
	}
}
