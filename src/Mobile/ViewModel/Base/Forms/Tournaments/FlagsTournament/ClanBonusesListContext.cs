/*
 * Builds the flags-tournament list of alliance bonus entries. The list holds one tournament
 * prototype only and is ordered by a key the player picks in a drop-down. Set copies the prototype
 * id and league from the user's alliance effects bonus and marks the context dirty. The base class
 * then calls Sort and SetAlliancesList with rating items. Sort keeps the items of that prototype
 * and orders them descending by SortMethod, which reads DropDownMenu.Index on every call.
 * GetClanBonusesList turns the sorted items into item states, with the user's own alliance first
 * as a separate group.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Assets.Core.Model.Gameplay.Alliances.Tactics.AllianceEffectsStaticData;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Forms.ClanBonusesForm;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament
{
    public class ClanBonusesListContext : AlliancesWithFlagsBaseContext
    {
        public readonly ContextList<ClanBonusItemContext> Items = new ContextList<ClanBonusItemContext>();
        public readonly DropDownContext DropDownMenu = new DropDownContext();

        /// <summary>
        /// Member order must match _filterStrings, because the selected drop-down index is cast
        /// straight to this enum.
        /// </summary>
        private enum SortTypes
        {
            // ReSharper disable UnusedMember.Local
            ByCityLevel,
            ByEffectsToApply,
            ByEffectsCountInClan,
            // ReSharper restore UnusedMember.Local
        }

        /// <summary>
        /// Localization keys shown in the drop-down; position N selects SortTypes value N.
        /// </summary>
        private readonly string[] _filterStrings =
        {
            "forms-allianceBonusesForm-sortTypes-byCityLevel",
            "forms-allianceBonusesForm-sortTypes-byEffectsToApply",
            "forms-allianceBonusesForm-sortTypes-byEffectsCountInClan",
        };

        public void Set(UserReadGuard user)
        {
            // With no effects bonus, the prototype id and league keep their previous values and no
            // refresh is requested.
            var bonus = user.Alliance.Tactics.EffectsBonus;
            if (bonus == null)
            {
                return;
            }

            PrototypeId = bonus.TournamentPrototypeId;
            CurrentAllianceLeague = bonus.League;

            // Requests a rebuild so the base class re-sorts and refills Items with the new
            // prototype and league.
            MarkAsDirty();
        }

        protected override void Initialize(UserReadGuard user)
        {
            DropDownMenu.Set(_filterStrings);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            base.Subscribe(user);
            // Each new sort choice marks the context dirty so the list is re-sorted; OnDisabled
            // removes this handler again.
            DropDownMenu.OnItemSelected += MarkAsDirty;
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();
            DropDownMenu.OnItemSelected -= MarkAsDirty;
        }

        protected override List<RatingItemEntity> Sort(UserReadGuard user, List<RatingItemEntity> items, long prototypeId)
        {
            // OrderByDescending is stable, so items with equal keys keep the order they arrived
            // in; for example, when sorting by city level, two level-5 cities stay in their
            // incoming order.
            return
                items.Where(item => item.TournamentId == prototypeId)
                     .OrderByDescending(item => SortMethod(user, AppModel.AllianceNotes[item.AllianceId]))
                     .ToList();
        }

        protected override void SetAlliancesList(UserReadGuard user, List<RatingItemEntity> ratingItemsList)
        {
            Items.Set(user, GetClanBonusesList(user, ratingItemsList));
        }

        protected override bool CheckOwnLeagueDisplayRequested()
        {
            return true;
        }

        /// <summary>
        /// Returns null when ratingItems is null, and that null is passed on to Items.Set.
        /// Otherwise the own alliance, if it has a tactics tournament prototype, forms the first
        /// group and every other rating item follows. The first of those also gets FirstInGroup, so
        /// the list can start two groups.
        /// </summary>
        private static IEnumerable<ClanBonusItemContext.State> GetClanBonusesList(UserReadGuard user, IEnumerable<RatingItemEntity> ratingItems)
        {
            if (ratingItems == null)
            {
                return null;
            }

            var clanBonusesList = new List<ClanBonusItemContext.State>();
            var tournamentPrototypeId = user.Alliance.Tactics.GetTacticsTournamentPrototypeId();

            // Зарегистрированный характер клана
            if (user.Alliance.HasAlliance && tournamentPrototypeId != null)
                clanBonusesList.Add(GetNewState(isFirst: true, allianceId: user.Alliance.Id, prototypeId: tournamentPrototypeId));

            // Бонусы остальных содружеств
            var isFirst = true;
            foreach (var item in ratingItems)
            {
                // The own alliance is already at the top, so it is skipped here; the null check
                // keeps a null UserAllianceId from matching anything.
                if (item.AllianceId == user.Alliance.UserAllianceId && user.Alliance.UserAllianceId != null)
                    continue;

                // Each entry gets the user's tactics tournament prototype id, not the rating
                // item's own tournament id.
                clanBonusesList.Add(GetNewState(isFirst, item.AllianceId, tournamentPrototypeId));
                isFirst = false;
            }

            return clanBonusesList;
        }

        private static ClanBonusItemContext.State GetNewState(bool isFirst, long allianceId, int? prototypeId)
        {
            return new ClanBonusItemContext.State
                {
                    FirstInGroup         = isFirst,
                    Note                 = AppModel.AllianceNotes[allianceId],
                    TournamentPrototypeId = prototypeId
                };
        }

        /// <summary>
        /// Higher keys sort first. An index outside the enum members falls to default and returns
        /// 0, so all items tie and keep their input order.
        /// </summary>
        private int SortMethod(UserReadGuard user, AllianceNote note)
        {
            switch ((SortTypes)DropDownMenu.Index)
            {
                case SortTypes.ByCityLevel:
                    return GetCityLevel(note);

                case SortTypes.ByEffectsToApply:
                    return GetApplyCount(user, note);

                case SortTypes.ByEffectsCountInClan:
                    return GetEffectsCountInClan(user, note);

                default:
                    return default(int);
            }
        }

        private static int GetEffectsCountInClan(UserReadGuard user, AllianceNote note)
        {
            var bonus = user.Alliance.Tactics.GetEffectsBonus(note);
            // Uses the DebuffsCount of the alliance's effects bonus, or 0 when it has none.
            return bonus != null ? bonus.DebuffsCount : default(int);
        }

        private static int GetCityLevel(AllianceNote note)
        {
            // A missing note, a note with no city, or a location that is not a city all give level
            // 0 and sort last.
            if (note == null || note.AllianceCityId == null) return default(int);
            var location = AppModel.LocationNotes[note.AllianceCityId.Value];
            if (location == null || !location.IsCity) return default(int);
            return location.CityInfo.Level;
        }

        private static int GetApplyCount(UserReadGuard user, AllianceNote note)
        {
            if (note == null) return default(int);
            var effect = user.Alliance.Tactics.GetEffectsBonus(note);
            if (effect == null) return default(int);
            var debuffsCount = user.Alliance.Tactics.GetActiveEffectsCount(user.Alliance.Tactics.GetActiveEffects(note), AllianceEffectApplyingType.Debuff);
            var totalDebuff = StaticData.Current.AllianceData.TacticsData.AllianceDebuffsTotal;
            // hasCount is AllianceDebuffsTotal minus MaxDebuffsNumber, or 0 when that difference
            // is null. Example: total 5, maximum 3 and 4 active debuffs give hasCount 2 and a key
            // of 2; with a null maximum the key is the full 4.
            var hasCount = ((totalDebuff - effect.MaxDebuffsNumber)?? 0);
            return debuffsCount - hasCount;
        }
    }
}
