/*
 * Shows the outcome of one battle stored as a user message: it finds the message by id, works out
 * from the viewing user's side whether they won, fills troop counts for both sides and builds the
 * trophy list. Set reads everything inside one user read guard, and closes the popup at once if
 * the message is absent. Closing invokes every handler added to the close event, including the
 * state's CloseCallback, which Set adds to the same delegate.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class BattlegroundResultPopupContext : PopupContext<BattlegroundResultPopupContext.State>
    {
        /// <summary>
        /// Delegate behind OnCloseAction; Set also appends the state's CloseCallback here, so
        /// ClosePopup invokes both through one call.
        /// </summary>
        private Action _onCloseAction;

        #region Fields to view

        public readonly BoolProperty IsVictory = new BoolProperty();

        public readonly StringProperty LeftAliveTroops = new StringProperty();
        public readonly StringProperty LeftTotalTroops = new StringProperty();
        public readonly StringProperty RightAliveTroops = new StringProperty();
        public readonly StringProperty RightTotalTroops = new StringProperty();

        public readonly Collection<TrophyItemBattlegroundContext> Trophies = new Collection<TrophyItemBattlegroundContext>();

        #endregion

        public event Action OnCloseAction
        {
            add { _onCloseAction += value; }
            remove { _onCloseAction -= value; }
        }

        protected override void Set()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                _onCloseAction += CurrentState.CloseCallback;

                var message = GetMessage(user, CurrentState.MessageId);
                if (message == null)
                {
                    ClosePopup();
                    return;
                }

                var battleResult = message.Body.BattleResult;
                var iAmAttack = battleResult.AttackerUserId == user.Id;
                // Victory means the attacker's outcome matches the user's role: a defender
                // (iAmAttack false) whose attacker lost (AttackerWon false) gets true.
                IsVictory.Set(battleResult.AttackerWon == iAmAttack);

                var left = battleResult.TroopsInitial == null ? 0 : battleResult.TroopsInitial.Capacity();
                var right = battleResult.OpponentTroopsInitial == null ? 0 : battleResult.OpponentTroopsInitial.Capacity();
                // Alive count is the initial count minus losses, each measured by Capacity(), with
                // a null list counting as 0; initial 10 and losses 3 give 7.
                var leftAlive = left - (battleResult.TroopsLosses == null ? 0 : battleResult.TroopsLosses.Capacity());
                var rightAlive = right - (battleResult.OpponentTroopsLosses == null ? 0 : battleResult.OpponentTroopsLosses.Capacity());

                LeftAliveTroops.Set(leftAlive);
                LeftTotalTroops.Set(left);
                // The opponent side shows "??" for both numbers when its initial total is 0 or
                // less, as when OpponentTroopsInitial is null; the user's side shows numbers even
                // at 0.
                RightAliveTroops.Set(right <= 0 ? "??" : rightAlive.ToString());
                RightTotalTroops.Set(right <= 0 ? "??" : right.ToString());

                Trophies.Set(user, BattleResultContext.GetTrophiesContexts(user, message.Body));
            }
        }

        /// <summary>
        /// Returns the first message whose header id equals messageId, or null when none matches.
        /// </summary>
        public static Message GetMessage( UserReadGuard user, long messageId )
        {
            return user.Messages.Repository.Messages.FirstOrDefault(message => message.Header.Id == messageId);
        }

        public override void ClosePopup()
        {
            Close(true);
            if (_onCloseAction != null)
                _onCloseAction();
        }

        public class State
        {
            public long MessageId;
            public Action CloseCallback;
        }
    }
}
