/*
 * Handles a gift code entry form. Availability comes from the gift block end time compared with
 * server time and is rechecked at initialization and on each normalization. Apply with an empty
 * code raises an alert, and the alert clears itself once text is entered because a handler is
 * subscribed to code changes until the code becomes non-empty. Apply with a code sends it to the
 * server, and on success a reward popup opens for the last opened quest state that counts as a
 * dynamic gift.
 */
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Forms.Settings
{
    using Core.Model;
    using Core.Model.Common.Settings;
    using Core.Model.Gameplay.Gifts;
    using Core.ViewModel;
    using Core.ViewModel.Common.Contextes;
    using Core.ViewModel.Common.Contextes.Core;

    public class GiftCodeContext: RefreshableContext
    {
        #region Properties: Public

        public readonly BoolProperty IsAvailable = new BoolProperty();
        public readonly StringProperty GiftCode = new StringProperty();
        public readonly BoolProperty ShowAlert = new BoolProperty();

        #endregion

        #region Methods: Protected

        protected override void Initialize(Core.Model.Gameplay.UserReadGuard user)
        {
            CheckIsAvailable(user);
        }

        protected override void Subscribe(Core.Model.Gameplay.UserReadGuard user)
        {
            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(Core.Model.Gameplay.UserReadGuard user)
        {
            CheckIsAvailable(user);
        }

        #endregion

        #region Methods: Public

        public void OnApplyClick()
        {
            // An empty code shows the alert and starts watching the code so the alert can hide
            // itself when the player types.
            if (string.IsNullOrEmpty(GiftCode))
            {
                ShowAlert.Set(true);
                GiftCode.OnChange += CheckIsCodeEmpty;
            }
            else
            {
                // The success callback runs after the server accepts the code and reads the user
                // fresh to find the quest state that the reward created.
                var cmd = new GiftApplyCodeCmd(GiftCode)
                    .IfOk(_ =>
                    {
                        using (var user = AppModel.ReadUser())
                        {
                            // Picks the last state in OpenedStates that is a dynamic gift; if
                            // there is none, no popup is shown.
                            var state = user.Quests.OpenedStates.LastOrDefault(s => user.Quests.IsDynamicGift(s));

                            if (state == null)
                            {
                                return;
                            }

                            AppViewModel.Popups.Open(PopupType.GiftRewardPopup, new Popups.GiftRewardPopupContext.State
                            {
                                QuestState = state,
                            });
                        }
                    });

                cmd.Execute();
            }
        }

        #endregion

        #region Methods: Private - Helpers

        void CheckIsAvailable(Core.Model.Gameplay.UserReadGuard user)
        {

            // Subtracting from a nullable end time gives null when there is no block, which counts
            // as available. An end 30 seconds ahead gives +30 s and is unavailable, while a past
            // end gives a non-positive value and is available.
            var blockedTimeEnd = user.Gifts.BlockedTo - AppModel.ServerTime.UtcNow;
            IsAvailable.Set(!blockedTimeEnd.HasValue || blockedTimeEnd.Value.TotalSeconds <= 0);
        }

        /// <summary>
        /// Hides the alert and unsubscribes itself once the code is non-empty, so the check stops
        /// running after the first real input.
        /// </summary>
        private void CheckIsCodeEmpty()
        {
            if (!string.IsNullOrEmpty(GiftCode))
            {
                ShowAlert.Set(false);
                GiftCode.OnChange -= CheckIsCodeEmpty;
            }
        }

        #endregion
    }
}
