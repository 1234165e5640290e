/*
 * Shows the clan bonus list together with a countdown to when the user's alliance effects bonus
 * expires. Initialize captures that bonus once, Refresh rebuilds the list from the user, and each
 * normalized refresh recomputes the remaining time against server time and closes the form once it
 * has run out. The form refreshes on alliance note changes and on normalized ticks.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament;

namespace Assets.Mobile.ViewModel.Base.Forms.ClanBonusesForm
{
    public class ClanBonusesFormContext : FormContext
    {
        private TacticsEffectsBonuses _bonus;
        public readonly ClanBonusesListContext Bonuses = new ClanBonusesListContext();
        public readonly StringProperty Time = new StringProperty();

        protected override void Initialize(UserReadGuard user)
        {
            // Without a bonus, _bonus stays null, the time text stays empty and the form never
            // closes by itself.
            if (user.Alliance.Tactics.EffectsBonus == null)
                return;
            _bonus = user.Alliance.Tactics.EffectsBonus;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(AppModel.AllianceNotes.NotesChanged);
            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            TimeSpan? timeLeft = _bonus == null ? (TimeSpan?)null : _bonus.ExpirationDate - AppModel.ServerTime.UtcNow;
            // For example, an expiration 10 seconds before server time gives -10 seconds and
            // closes the form; SetTime still runs afterwards with that negative span.
            if (timeLeft != null && timeLeft.Value.TotalSeconds < 0)
                Close();
            SetTime(timeLeft);
        }

        private void SetTime(TimeSpan? time)
        {
            string value = time == null ? string.Empty : FormatHelper.GetDateTimeString(time.Value, DateFormatModes.ThreeValues, false, false, false, true);
            Time.Set(value);
        }

        protected override void Refresh(UserReadGuard user)
        {
            Bonuses.Set(user);
        }
    }
}
