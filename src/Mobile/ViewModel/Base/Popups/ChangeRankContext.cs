/*
 * Shows the alliance ranks the user may give one member and tracks the picked rank. On save it
 * sends a rank change only when the pick differs from the member's current rank.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Rank picker for one alliance member. It offers the ranks the user may give: a leader any
    /// rank, handing over the lead included, a deputy the ranks below deputy.
    /// </summary>
    public class ChangeRankContext : PopupContext<ChangeRankContext.State>
    {
        public class State
        {
            public long UserId;
            public AllianceMemberRankId Rank;
            /// <summary>
            /// Runs after the rank has been changed.
            /// </summary>
            public Action OnClose;
        }

        public readonly ContextList<RankListItemContext> Ranks = new ContextList<RankListItemContext>();
        public readonly BoolProperty CanSave = new BoolProperty();

        private AllianceMemberRankId _selectedRank;

        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Set()
        {
            // The pick starts at the member's current rank, so saving without choosing another
            // rank just closes the popup.
            _selectedRank = CurrentState.Rank;
            CanSave.Set(false);

            AllianceMemberRankId? userRank;
            using (var user = AppModel.ReadUserOrUseCurrent())
                userRank = user.Alliance.UserRankId;

            var ranks = (AllianceMemberRankId[]) Enum.GetValues(typeof(AllianceMemberRankId));
            // Index is taken before filtering, so it is the rank's place in the whole enum, not in
            // the shown list. Invited is never offered. A user with no rank, or with a rank other
            // than leader or deputy, gets an empty list. A deputy gets only ranks whose value is
            // above Deputy.
            Ranks.Set(ranks
                .Select((rank, index) => new RankListItemContext.Params
                {
                    Index = index,
                    Rank = rank,
                    IsSelected = rank == CurrentState.Rank,
                    OnSelectAction = OnRankSelected
                })
                .Where(p => p.Rank != AllianceMemberRankId.Invited && userRank != null
                            && (userRank == AllianceMemberRankId.Leader || (userRank == AllianceMemberRankId.Deputy && p.Rank > AllianceMemberRankId.Deputy))));
        }

        private void OnRankSelected(AllianceMemberRankId rank)
        {
            _selectedRank = rank;
            foreach (var item in Ranks)
            {
                if (item.Rank != rank)
                    item.Uncheck();
            }

            // Picking the member's current rank again disables saving.
            CanSave.Set(rank != CurrentState.Rank);
        }

        public void OnSaveClick()
        {
            if (_selectedRank == CurrentState.Rank)
            {
                ClosePopup();
                return;
            }

            // The callback uses the state captured here. The popup closes at once without waiting,
            // and OnClose runs only if the change succeeds.
            var state = CurrentState;
            new ChangeRankCmd(state.UserId, _selectedRank).IfOk(cmd =>
            {
                if (state.OnClose != null)
                    state.OnClose();
            }).Execute();
            ClosePopup();
        }
    }
}
