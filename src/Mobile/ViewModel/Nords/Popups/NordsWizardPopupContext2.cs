/*
 * Wizard popup that tells the player their hero is under attack and lets them watch the battle. On
 * enable it requests the newest Military adviser messages and marks itself dirty on success, so
 * Refresh runs again. Refresh publishes the character type as HeroIndex. SetText chooses the
 * button and body text from Intro and the character type. OnOpenBattle finds the player's battle
 * message and plays the battle. When the battle animation closes, a battle result form is queued
 * for automatic opening.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages;
using Assets.Core.Model.Gameplay.Messages.Commands;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoOpenQueries;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Nords.Popups
{
	public class NordsWizardPopupContext2 : PopupContextRefreshable
	{
		private long? _messageId;

		public readonly IntProperty HeroIndex = new IntProperty();

		public readonly StringProperty Text = new StringProperty();

		public readonly StringProperty ButtonText = new StringProperty();

		public readonly BoolProperty Intro = new BoolProperty();

		public NordsWizardPopupContext2()
		{
		}

		protected override void OnEnabled()
		{
			base.OnEnabled();
			new GetNewestMessagesCmd(new AdviserTypeId[] { AdviserTypeId.Military }).IfOk(cmd => MarkAsDirty()).Execute();
		}


		protected override void Refresh(UserReadGuard user)
		{
			HeroIndex.Set(user.Character.CharacterTypeId);
		}

		public void SetText()
		{
			// Intro true gives the watch-battle button, and false gives continue.
			ButtonText.Set(Localizer.Instance.Localize(!Intro ? "controls-wizardPopup-continueButtonText" : "controls-wizardPopup-weAreUnderAttack-watchBattle"));
			using (UserReadGuard user = AppModel.ReadUser())
			{
				// Character types 1 to 6 map to cases 0 to 5. For example, type 3 gives case 2 and
				// the ElfMale texts. Any other type leaves Text unchanged.
				switch (user.Character.CharacterTypeId - 1)
				{
					case 0:
						Text.Set(Localizer.Instance.Localize(!Intro ? "controls-wizardPopup-weAreUnderAttack-NordMale-outro" : "controls-wizardPopup-weAreUnderAttack-NordMale-intro"));
						return;
					case 1:
						Text.Set(Localizer.Instance.Localize(!Intro ? "controls-wizardPopup-weAreUnderAttack-NordFemale-outro" : "controls-wizardPopup-weAreUnderAttack-NordFemale-intro"));
						return;
					case 2:
						Text.Set(Localizer.Instance.Localize(!Intro ? "controls-wizardPopup-weAreUnderAttack-ElfMale-outro" : "controls-wizardPopup-weAreUnderAttack-ElfMale-intro"));
						return;
					case 3:
						Text.Set(Localizer.Instance.Localize(!Intro ? "controls-wizardPopup-weAreUnderAttack-ElfFemale-outro" : "controls-wizardPopup-weAreUnderAttack-ElfFemale-intro"));
						return;
					case 4:
						Text.Set(Localizer.Instance.Localize(!Intro ? "controls-wizardPopup-weAreUnderAttack-OrcMale-outro" : "controls-wizardPopup-weAreUnderAttack-OrcMale-intro"));
						return;
					case 5:
						Text.Set(Localizer.Instance.Localize(!Intro ? "controls-wizardPopup-weAreUnderAttack-OrcFemale-outro" : "controls-wizardPopup-weAreUnderAttack-OrcFemale-intro"));
						return;
					default:
						{
							return;
						}
				}
			}
		}

		public void OnOpenBattle()
		{
			long? messageId = null;
			using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
			{
				// Matches a message whose battle result names as attacker the negated user id. For
				// example, user id 42 matches attacker id -42.
				Message message = user.Messages.Repository.Messages.FirstOrDefault((Message m) => (m.Body.BattleResult == null ? false : m.Body.BattleResult.AttackerUserId == -1L * user.Id));
				if (message != null)
					messageId = message.Header.Id;
			}
			// With no matching message nothing opens, and _messageId keeps any earlier value.
			if (!messageId.HasValue)
			{
				return;
			}
			// Stored so that the close callback knows which battle result to show.
			_messageId = messageId;
			AppViewModel<MainSceneManager>.Impl.OpenBattle(messageId.Value, OnCloseBattleAnimation);
		}

		private void OnCloseBattleAnimation()
		{
			if (_messageId != null)
			{
				// The result form is queued for automatic opening rather than opened directly.
				AutoFirstOpenContext.QueryQueue.Enqueue(new AutoOpenFormQuery(FormType.BattleResultForm, 0, new BattleResultContext.State()
				{
					MessageId = _messageId.Value
				}));
			}
		}
	}
}
