/*
 * Backs one entry in a free-gift list, which is a placeholder (dummy), a Facebook friend from note
 * data, or a received free gift. Set picks the path from the State. The gift path resolves the
 * sender's social id against Facebook friends and notes, fills the name, avatar and resources, and
 * starts normalized refreshes. While the gift is still inside its bonus period,
 * RefreshOnNormalized counts down the remaining time; once the period ends, CheckBonus swaps in
 * recalculated resources and the countdown stops. Selection is toggled by the user, which raises
 * SelectionChanged, or set by the owner through SetItemSelection.
 */
using System;
using System.Globalization;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.SocialInteraction.Facebook;
using Assets.Core.Model.Common.SocialInteraction.Facebook.Commands;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Misc.FreeGifts;
using Assets.Core.Model.Gameplay.Stats;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Forms.Virality
{
    public class FreeFBGiftItem : RefreshableContext, ISettableContext<FreeFBGiftItem.State>
    {
        public readonly BoolProperty IsDummy = new BoolProperty();
        public readonly BoolProperty Selected = new BoolProperty();
        public readonly BoolProperty HasBonus = new BoolProperty();

        public readonly StringProperty NickName = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty BonusTime = new StringProperty();

        public readonly AvatarContext Avatar = new AvatarContext();
        public readonly ResourcesContext Resources = new ResourcesContext();

        /// <summary>
        /// Starts with an empty handler so SelectItem can raise it without a null check.
        /// </summary>
        public event Action SelectionChanged = delegate { };

        private string _socialId;
        private long _fbId;
        private string _fbIdStr;
        private string _socialRequestId;
        /// <summary>
        /// Replaced by the gift's resources, and later by recalculated ones once the bonus period
        /// has passed.
        /// </summary>
        private Resources _giftResources = new Resources();
        private FreeGift _gift;

        public Resources GiftResources { get { return _giftResources; } }
        public long FacebookId { get { return _fbId; } }
        public string FacebookIdStr { get { return _fbIdStr; } }
        public string FromSocialId { get { return _socialId; } }
        public string SocialRequestId { get { return _socialRequestId; } }

        public class State
        {
            /// <summary>
            /// Only one of the two information objects is used; Set prefers GiftNoteInformation
            /// when both are given.
            /// </summary>
            public State(bool isDummy = false, ViralityGiftNoteInformation giftNoteInformation = null, ViralityGiftUserInformation giftUserInformation = null)
            {
                IsDummy = isDummy;
                GiftNoteInformation = giftNoteInformation;
                GiftUserInformation = giftUserInformation;
            }

            public bool IsDummy { get; private set; }
            public ViralityGiftNoteInformation GiftNoteInformation { get; private set; }
            public ViralityGiftUserInformation GiftUserInformation { get; private set; }
        }
        
        public void Set(State data)
        {
            // Dummy entries get IsDummy true and Selected false, and skip all data filling.
            if (data.IsDummy)
            {
                IsDummy.Set(data.IsDummy);
                Selected.Set(!data.IsDummy);
                return;
            }

            Selected.Set(true);

            if (data.GiftNoteInformation != null)
                Set(data.GiftNoteInformation.Note, data.GiftNoteInformation.UserNote);
            else if (data.GiftUserInformation != null)
                Set(data.GiftUserInformation.User, data.GiftUserInformation.Gift);
        }

        private void Set(FacebookNote note, Core.Model.Gameplay.Users.Notes.UserNote userNote)
        {
            if (note == null)
                return;

            _socialId = note.SocialId;
            _fbId = note.Id;
            _fbIdStr = note.Id.ToString(CultureInfo.InvariantCulture);
            // The sector name comes from the user note when one exists; the Facebook name is shown
            // in parentheses.
            NickName.Set(userNote == null ? string.Empty : userNote.SectorName);
            Name.Set(string.Format("({0})", note.Name));
            Avatar.Set(userNote);
        }

        private void Set(UserReadGuard user, FreeGift gift)
        {
            _gift = gift;
            _socialId = gift.FromSocialId;
            _socialRequestId = gift.SocialRequestId;
            _giftResources = gift.Resources;
            Resources.Set(gift.Resources);

            // Gift ids of the form "fb" plus a number are matched to a Facebook friend by numeric
            // id, e.g. "fb123" parses to 123, and that friend's SocialId replaces the gift's for
            // the lookups below; if parsing fails or no friend matches, the gift's id stays.
            if (gift.FromSocialId.StartsWith("fb"))
            {
                long fbId;
                if (long.TryParse(gift.FromSocialId.Remove(0, "fb".Length), out fbId) && AppModel.Social.Facebook.Friends != null)
                {
                    var newFormatNote = AppModel.Social.Facebook.Friends.FirstOrDefault(item => item.Id == fbId);

                    if (newFormatNote != null)
                        _socialId = newFormatNote.SocialId;
                }
            }

            var fbNote = AppModel.Social.Facebook.Notes.GetBySocialId(_socialId);
            var userNote = AppModel.UserNotes.GetBySocialId(_socialId);

            // Without a Facebook note, the Facebook id fields are left as they were and the name
            // is cleared.
            if (fbNote != null)
            {
                _fbId = fbNote.Id;
                _fbIdStr = fbNote.Id.ToString(CultureInfo.InvariantCulture);
                NickName.Set(userNote == null ? string.Empty : userNote.SectorName);
                Name.Set(string.Format("({0})", fbNote.Name));
            }
            else
                Name.Set(string.Empty);

            Avatar.Set(userNote);
            CheckBonus(user);

            // Enables the countdown in RefreshOnNormalized, which disables itself once the bonus
            // is gone.
            Subscriber.EnableOnNormalized(user);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            CheckBonus(user);

            if (HasBonus)
            {
                // Remaining bonus time is the creation time plus the bonus period, minus the
                // user's normalization time.
                var diffTimeSpan = _gift.DateCreatedRaw.Add(StatsWrapperReadOnly.BonusPeriod) - user.Normalization.Time;
                BonusTime.Set(FormatHelper.GetDateTimeString(diffTimeSpan, DateFormatModes.Full));
            }
            else
                Subscriber.DisableOnNormalized();
        }

        private void CheckBonus(UserReadGuard user)
        {
            // HasBonus holds while the gift's creation date still counts as a bonus request.
            HasBonus.Set(_gift != null && user.Stats.IsBonusGiftRequest(_gift.DateCreated));

            // A gift flagged as a bonus but past its bonus period has its resources recalculated
            // and shown instead; this runs again on each call while that state holds.
            var bonusRecalculated = _gift != null && !user.Stats.IsBonusGiftRequest(_gift.DateCreated) && _gift.Bonus;
            if (bonusRecalculated)
            {
                _giftResources = user.Stats.RecalculateExpiredGift(_gift);
                Resources.Set(_giftResources);
            }
        }

        public void SetItemSelection(bool selected)
        {
            // Dummy entries ignore selection from the owner.
            if (IsDummy)
                return;

            Selected.Set(selected);
        }

        public void SelectItem()
        {
            Selected.Set(!Selected.Value);
            SelectionChanged();
        }

        public void OnSendInvites()
        {
            new SendFacebookInvitesCmd().Execute();
        }
    }
}
