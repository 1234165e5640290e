/*
 * A row for the alliance rating and invitation lists. Set looks at the parameter's runtime type:
 * invitation parameters go to the embedded alliance list item, and rating parameters fill emblem,
 * territory, bonus and place from the cached alliance note. OnClick uses the stored AllianceId to
 * open either the user's embassy or the alliance's description.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Network;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.AllianceDescription;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.EmbassyItems;

namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
    public class AllianceRatingItemContext : RatingItemsBaseContext,
        ISettableContext2<IRatingItemParameter>
    {
        /// <summary>
        /// Parameters for an invitation row. Index and the remove callback are passed on to the
        /// list item, so removal can report which row it came from.
        /// </summary>
        public class AllianceItemParams : IRatingItemParameter
        {
            public System.Action<int, UserAllianceInvitation> InvitationRemoveCallback;
            public UserAllianceInvitation Invitation;
            public int Index;
        }

        public long AllianceId { get; protected set; }

        public readonly AllianceListItemContext Alliance = new AllianceListItemContext();
        public readonly AllianceNoteContext AllianceNote = new AllianceNoteContext();
        public readonly AllianceEmblemContext EmblemContext = new AllianceEmblemContext();
        public readonly BoolProperty ShowBonus = new BoolProperty();
		
        public void Set(UserReadGuard user, RatingItemParameters value)
        {
            // A missing item or an uncached alliance note returns early, and every property keeps
            // its previous value.
            if (value.Item == null)
            {
                return;
            }

            var allianceNote = AppModel.AllianceNotes[value.Item.EntityId];
            if (allianceNote == null)
            {
                return;
            }

            AllianceId = value.Item.EntityId;

            AllianceNote.Set(user, allianceNote, false);
            // Subscribes the list's callback to the note context's join-command event, so a join
            // started from this row reaches the list.
            AllianceNote.OnJoinCmdInited += value.Callback;

            EmblemContext.Set(AllianceNote.Logo, AllianceNote.AllianceId, allianceNote.Name);

            Points.Set(AllianceInfoHelper.GetAllianceOccupiedTerritoryString(value.Territory));

            // ShowBonus and Bonus are written only when points are positive; otherwise they keep
            // their previous values.
            if (value.Item.Points > 0)
            {
                ShowBonus.Set(true);
                Bonus.Set(FormatHelper.FormatNumber(value.Item.Points, 1000));
            }
            AwardState.Set((int) ShowFlags.Bonus);
            SetPlaceMode(value.Place);
            SetQuestBonuses(value.QuestBonuses);
        }

        protected override void SetPlaceMode(int place)
        {
            base.SetPlaceMode(place);
            // After the base class handles the place mode, the numeric place is shown as well.
            PlaceNumber.Set(place);
        }

        public void Set(UserReadGuard user, IRatingItemParameter value)
        {
            // Invitation parameters are checked first. A parameter of any other type leaves the
            // row unchanged.
            var allianceParams = value as AllianceItemParams;
            if (allianceParams != null)
            {
                Set(user, allianceParams);
                return;
            }
            var ratingParams = value as RatingItemParameters;
            if (ratingParams != null)
            {
                Set(user, ratingParams);
            }
        }

        public void Set(UserReadGuard user, AllianceItemParams value)
        {
            Alliance.SetIvitation(user, value.Invitation, value.Index);
            Alliance.OnRemoveInvitationClick = value.InvitationRemoveCallback;
        }

        public virtual void OnClick()
        {
            bool isYourAlliance;
            // The user is read inside a using block, so the read guard is released before any form
            // opens.
            using (var user = AppModel.ReadUser())
            {
                // Requires HasAlliance as well as a matching id, so a user with no alliance always
                // gets the description form.
                isYourAlliance = user.Alliance.HasAlliance && user.Alliance.Id == AllianceId;
            }
            if (isYourAlliance)
            {
                AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State { TabToOpen = EmbassyContext.Tab.AllianceInfo});
            }
            else
            {
                AppViewModel.Forms.Open(FormType.AllianceDescriptionForm, new AllianceDescriptionContex.State {AllianceId = AllianceId});
            }
        }
    }
}
