/*
 * Fills one alliance row in a clan-bonus list. Set takes an alliance note with grouping and
 * tournament data, looks up the alliance's city name and level in the location notes, and fills
 * the name, emblem and effects info. It also works out whether the current user may edit tactics
 * effects on that alliance. SetEffectsInto turns the bonus the user's tactics hold for that
 * alliance into buff and debuff text and a protection count. OpenEffectsForm reuses the stored
 * alliance id and opens only when a tournament prototype id was supplied.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.AllianceEffectsForm;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem;

namespace Assets.Mobile.ViewModel.Base.Forms.ClanBonusesForm
{
    public class ClanBonusItemContext : SimpleContext, ISettableContext2<ClanBonusItemContext.State>
    {
        public class State
        {
            public AllianceNote Note;
            public bool FirstInGroup;
            public int? TournamentPrototypeId;
        }

        /// <summary>
        /// Copied from the state on each Set; a null value stops OpenEffectsForm from opening
        /// anything.
        /// </summary>
        private int? _prototypeId;
        private long _allianceId;

        public readonly EffectsSimpleContext EffectsInfo = new EffectsSimpleContext();
        public readonly BoolProperty IsOwnAlliance = new BoolProperty();
        public readonly StringProperty BuffString = new StringProperty();
        public readonly StringProperty DebuffString = new StringProperty();
        public readonly IntProperty ProtectionCount = new IntProperty();
        public readonly BoolProperty CanEditEffects = new BoolProperty();
        public readonly BoolProperty FirstInGroup = new BoolProperty();

        public readonly AllianceEmblemContext Emblem = new AllianceEmblemContext();
        public readonly StringProperty AllianceName = new StringProperty();
        public readonly StringProperty ShortName = new StringProperty();

        public readonly StringProperty AllianceCityName = new StringProperty();
        public readonly IntProperty Level = new IntProperty();

        public void Set(UserReadGuard user, State state)
        {
            // With no state or note, every property keeps the values from the previous Set.
            if (state == null || state.Note == null)
                return;

            _prototypeId = state.TournamentPrototypeId;
            AllianceNote allianceNote = state.Note;
            _allianceId = allianceNote.Id;

            string cityName;
            int cityLevel;
            GetCityInfo(allianceNote.AllianceCityId, out cityName, out cityLevel);
            AllianceCityName.Set(cityName);
            Level.Set(cityLevel);

            AllianceName.Set(allianceNote.Name);
            ShortName.Set(allianceNote.ShortName);
            Emblem.Set(allianceNote.Logo, allianceNote.Id, allianceNote.Name);
            FirstInGroup.Set(state.FirstInGroup);
            EffectsInfo.Set(user, allianceNote.Id);
            // A user without an alliance never counts as the owner, even if ids happened to match.
            IsOwnAlliance.Set(user.Alliance.HasAlliance && user.Alliance.Id == allianceNote.Id);
            TacticsEffectsBonuses effectsBonus = user.Alliance.Tactics.GetEffectsBonus(allianceNote);
            // All parts must hold: the user is in an alliance, is not a trial member, has tactics
            // permissions, and has effects of the relevant kind (buffs for their own alliance,
            // debuffs for others). On top of that, either no bonus is applied to this alliance yet
            // or CanApplyEffects allows another one.
            CanEditEffects.Set(user.Alliance.HasAlliance && !user.Alliance.UserIsTrial
                               && user.Alliance.Tactics.HasTacticsPermissions()
                               && HasEffects(user, IsOwnAlliance)
                               && (effectsBonus == null || user.Alliance.Tactics.CanApplyEffects(allianceNote)));
            SetEffectsInto(effectsBonus);
        }

        private void SetEffectsInto(TacticsEffectsBonuses bonus)
        {
            bool isActivated = bonus != null;
            // With no bonus both counts are 0, which GetStringValue shows as "-".
            int buffsCount = isActivated ? bonus.BuffsCount : 0;
            int debuffsCount = isActivated ? bonus.DebuffsCount : 0;
            BuffString.Set(GetStringValue(buffsCount));
            DebuffString.Set(GetStringValue(debuffsCount));

            int protectionCount = 0;
            // Protection is the static total of alliance debuffs minus this bonus's debuff cap;
            // for example, a total of 5 and a cap of 3 give 2. Without a bonus or without a cap it
            // stays 0.
            if (isActivated && bonus.MaxDebuffsNumber.HasValue)
            {
                int maxDebuffsNumber = StaticData.Current.AllianceData.TacticsData.AllianceDebuffsTotal;
                protectionCount = maxDebuffsNumber - bonus.MaxDebuffsNumber.Value;
            }
            ProtectionCount.Set(protectionCount);
        }

        /// <summary>
        /// Yields a name and level only when the id points to a location note that is a city; a
        /// null id, a missing note or a non-city note all give an empty name and level 0.
        /// </summary>
        private static void GetCityInfo(long? noteId, out string name, out int level)
        {
            if (noteId != null)
            {
                LocationNote locationNote = AppModel.LocationNotes[noteId.Value];
                if (locationNote != null && locationNote.IsCity)
                {
                    name = locationNote.Name;
                    level = locationNote.CityInfo.Level;
                    return;
                }
            }

            name = string.Empty;
            level = 0;
        }

        private static bool HasEffects(UserReadGuard user, bool isOwnAlliance)
        {
            // Reads the user's own alliance tactics bonus, not the bonus for the row's alliance.
            TacticsEffectsBonuses bonus = user.Alliance.Tactics.EffectsBonus;
            if (bonus == null)
                return false;

            // The own alliance is checked for buffs and any other alliance for debuffs; no bonus
            // or a zero count gives false.
            int count = !isOwnAlliance ? bonus.DebuffsCount : bonus.BuffsCount;
            return count > 0;
        }

        private static string GetStringValue(int value)
        {
            // Zero or negative values show as "-": 0 gives "-", 4 gives "4".
            return value <= 0 ? "-" : value.ToString();
        }

        public void OpenEffectsForm()
        {
            // The prototype id only gates the call; the form receives just the alliance id.
            if (_prototypeId != null)
                AppViewModel.Forms.Open(FormType.AllianceEffectsForm, new AllianceEffectsFormContext.State
                {
                    AllianceId = _allianceId,
                });
        }
    }
}
