/*
 * Base for the alliance tactics block. Set looks up the alliance's active tactics effects, decides
 * whether there is anything to show, and passes the effects to the subclass's FillData, which in
 * EffectsItemContext sets TimeToExpire. While enabled, each normalized refresh rebuilds the
 * remaining-time text from TimeToExpire and server time.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.AllianceEffectsForm;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
    public abstract class EffectsItemBaseContext : RefreshableContext
    {
        protected abstract void FillData(UserReadGuard user, List<AllianceTacticsEffect> effects);

        public readonly StringProperty Time = new StringProperty();
        public readonly BoolProperty HasInfo = new BoolProperty();
        protected DateTime? TimeToExpire;
        protected long? AllianceId;

        /// <summary>
        /// With no alliance id, HasInfo is cleared and FillData is skipped, so the subclass lists
        /// and TimeToExpire keep their earlier values. With an id, FillData runs even when HasInfo
        /// ends up false.
        /// </summary>
        public virtual void Set(UserReadGuard user, long? allianceId)
        {
            AllianceId = allianceId;
            if (!allianceId.HasValue)
            {
                HasInfo.Set(false);
                return;
            }

            var effects = user.Alliance.Tactics.GetActiveEffects(allianceId.Value);
            HasInfo.Set(!effects.IsNullOrEmpty() && IsAvailableAlliance(user, allianceId.Value));
            FillData(user, effects);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.EnableOnNormalized(user);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            SetTime();
        }

        /// <summary>
        /// The user's own alliance counts as available unless its deletion is in progress. Any
        /// other alliance needs a cached note with no deletion time; a missing note means
        /// unavailable.
        /// </summary>
        protected bool IsAvailableAlliance(UserReadGuard user, long allianceId)
        {
            var userAllianceId = user.Alliance.UserAllianceId;
            if (userAllianceId == allianceId && userAllianceId.HasValue)
            {
                return (!user.Alliance.DeletionInProgress);
            }

            AllianceNote note = AppModel.AllianceNotes[allianceId];

            return note != null && !note.DeletionTime.HasValue;
        }

        protected void SetTime()
        {
            var time = TimeToExpire.HasValue ? TimeToExpire.Value - AppModel.ServerTime.UtcNow : (TimeSpan?) null;
            Time.Set(GetTimeString(time));
        }

        /// <summary>
        /// Example: an expiry at 12:10:00 with server time 12:00:00 gives ten minutes, which is
        /// formatted. A past expiry or no expiry gives an empty string.
        /// </summary>
        private static string GetTimeString(TimeSpan? time)
        {
            return time.HasValue && time.Value.TotalSeconds > 0
                ? FormatHelper.GetDateTimeString(time.Value, DateFormatModes.ThreeValues, false, false, false, true)
                : string.Empty;
        }
    }
}
