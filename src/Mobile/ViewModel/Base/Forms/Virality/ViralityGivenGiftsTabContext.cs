/*
 * Lists received free gifts, largest first, and lets the player claim the selected ones and send
 * gifts back. Each refresh rebuilds the rows from the user's FreeGifts, skips gifts without a
 * sender social id and appends a dummy row. It also stores the number of daily gifts still
 * available. ClaimAndSend shows a limit message when that number is zero or less. Otherwise it
 * accepts the selected gifts by their social request ids, and only after that succeeds does it
 * send Facebook gifts to the selected senders not already gifted today. The recipients returned
 * are then passed on to SendFreeGiftsCmd.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.SocialInteraction.Facebook;
using Assets.Core.Model.Common.SocialInteraction.Facebook.Commands;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Misc.FreeGifts;
using Assets.Core.Model.Gameplay.Stats.Commands;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Base.Forms.Virality
{
    public class ViralityGivenGiftsTabContext : ViralityGiftsBase
    {
        public readonly StringProperty Info = new StringProperty();
        public readonly StringProperty GiftsLeft = new StringProperty();

        readonly FreeFBGiftItem.State _dummy = new FreeFBGiftItem.State(true);
        /// <summary>
        /// Set on each refresh, and zero when there are no real rows. ClaimAndSend uses it as its
        /// gate.
        /// </summary>
        int _availableGifts;

        public ViralityGivenGiftsTabContext()
        {
        }

        protected override void OnRefreshed(UserReadGuard user)
        {
            UnsubscribeFromItems();
            Items.Set(GetItems(user));
            SubscribeToItems();
            HasItems.Set(Items.Count > 1);
            // Only the dummy row is present in this branch. The selected flag is forced off
            // because CheckSelection is not called here.
            if (!HasItems)
            {
                HasSelectedItems.Set(false);
                _availableGifts = 0;
                Info.SetLocalizedValue("forms-viralityForm-fbGiftsInfo");
            }
            else
            {
                _availableGifts = user.Stats.GetAvailableGiftsQuantity();
                Info.Set(!HasItems
                    ? Localizer.Instance.Localize("forms-viralityForm-fbGiftsInfo")
                    : Localizer.Instance.Localize("forms-viralityForm-dailyGiftsAmount", _availableGifts));
                CheckSelection();
            }
        }

        IEnumerable<FreeFBGiftItem.State> GetItems(UserReadGuard user)
        {
            var freeGifts = user.Stats.FreeGifts;
            if (freeGifts != null && freeGifts.Gifts != null)
            {
                // Sorts by the sum of Money, Titanite and Uranium. For example, a gift of 100, 50
                // and 0 (150) comes before one totalling 120. OrderByDescending is stable, so ties
                // keep their source order.
                foreach (var gift in freeGifts.Gifts.OrderByDescending(g => g.Resources.Money + g.Resources.Titanite + g.Resources.Uranium))
                {
                    if (string.IsNullOrEmpty(gift.FromSocialId))
                        continue;

                    // The row finds the sender's Facebook note and user note itself; a sender with
                    // no known Facebook note gets no name and is not sent a gift back.
                    yield return new FreeFBGiftItem.State(false, null, new ViralityGiftUserInformation(user, gift));
                }
            }

            yield return _dummy;
        }

        List<string> GetSelectedSocialIds()
        {
            // Collects the social request ids of the selected rows. The accept command uses these,
            // and rows without a request id are skipped.
            return Items.List.Where(g => g.Selected && !string.IsNullOrEmpty(g.SocialRequestId))
                .Select(g => g.SocialRequestId).ToList();
        }

        string[] GetRecieversIds()
        {
            string[] recieversFaceBookIds;
            using (var user = AppModel.ReadUser())
            {
                // Senders already sent to today are left out. Their gifts are still claimed but
                // get nothing back. With no list of today's recipients, every sender is sent one.
                var sentToday = user.Stats.FreeGifts.SentToSocialIdsToday;
                // Keeps selected rows that have a Facebook id string and whose sender is not in
                // today's recipient list.
                recieversFaceBookIds = Items.List.Where(g => g.Selected && !string.IsNullOrEmpty(g.FacebookIdStr) &&
                                                            (sentToday == null || !sentToday.Contains(g.FromSocialId)))
                .Select(g => g.FacebookIdStr).ToArray();
            }
            return recieversFaceBookIds;
        }

        void Execute()
        {
            // Both id lists are taken before the accept command runs. If accepting leads to Items
            // being rebuilt, the ids still reflect the selection at the time of the tap.
            var accepted = GetSelectedSocialIds();
            var recieversFaceBookIds = GetRecieversIds();
            new AcceptFreeGiftsCmd(accepted)
                .IfOk(cmd => CallSendFreeGiftsCmd(recieversFaceBookIds))
                .Execute();
        }

        private void CallSendFreeGiftsCmd(string[] ids)
        {
            // With no receivers, nothing is sent back, but the accepted gifts stay claimed.
            if (ids == null || ids.Length == 0)
                return;

            new SendFacebookResourcesGiftCmd(ids)
                .IfOk(res =>
                {
                    // A missing or cancelled Facebook result ends the flow before
                    // SendFreeGiftsCmd.
                    if (res.ResultDto == null || res.ResultDto.IsCancelled)
                        return;

                    var socialIds = new List<string>();
                    foreach (var recipient in res.ResultDto.Recipients)
                    {
                        // Recipients missing from the note cache, or with an empty social id, are
                        // dropped. SendFreeGiftsCmd runs only if at least one recipient remains.
                        var note = AppModel.Social.Facebook.Notes[recipient];
                        if(note != null && !string.IsNullOrEmpty(note.SocialId))
                            socialIds.Add(note.SocialId);
                    }

                    if (socialIds.Count > 0)
                        new SendFreeGiftsCmd(socialIds, false, res.ResultDto.RequestId.ToString(CultureInfo.InvariantCulture))
                            .Execute();
                })
                .Execute();
        }

        public void ClaimAndSend()
        {
            // Zero or negative means the daily limit is reached. A message box with a red button
            // is shown and nothing is claimed.
            if (_availableGifts <= 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-viralityForm-dailyGiftsLimitReached"), DialogResult.Ok,
                    true, buttonColor: ButtonColor.Red);
            }
            else
            {
                Execute();
            }
        }
    }
}
