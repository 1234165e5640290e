/*
 * Caches ratings data on the client: rating tops per period and type, each user's ratings per
 * period, prize lists per rating type, and tournament prize tables per prototype. Every read and
 * write of these four dictionaries takes the same lock, and updating an existing top merges items
 * rather than replacing it. It also derives numeric rating ids for tournament leagues, groups and
 * alliances from a prototype id, and picks the alliance rating type from feature settings.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Ratings.Tournaments;
using Assets.Core.Model.Gameplay.Ratings.Tournaments.Alliance;
using Assets.Core.Model.Gameplay.Ratings.Tournaments.SperLeague;
using Assets.Core.Model.Gameplay.Users.Notes;

namespace Assets.Core.Model.Gameplay.Ratings
{
    public class RatingManager
    {
        /// <summary>
        /// Number of leagues per tournament; GetRatingsTypes builds one id for each league 1 to 6.
        /// </summary>
        private const int LeaguesCount = 6;
        private readonly object _syncObject = new object();
        /// <summary>
        /// Outer key is the RatingPeriod as int, inner key the RatingType as long.
        /// </summary>
        private readonly Dictionary<int, Dictionary<long, RatingTop>> _tops;
        /// <summary>
        /// Outer key is the RatingPeriod as int, inner key the user id.
        /// </summary>
        private readonly Dictionary<int, Dictionary<long, UserRatings>> _userRatings;
        /// <summary>
        /// Keyed by rating type as long; a stored null and a missing key both read back as null.
        /// </summary>
        private readonly Dictionary<long, List<UserPrize>> _prizes;
        private readonly Dictionary<long, TournamentPrize> _tournamentPrizes;
        /// <summary>
        /// Cached user ratings older than this are treated as stale by GetUserRatingsCmd.
        /// </summary>
        public readonly TimeSpan UserRatingUpdateTimeout = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Offset that GetAllianceLeagueRatingId adds in front of the prototype and league part.
        /// </summary>
        private const long MinAllianceLeagueRatingId = 2000000000L;

        public RatingManager()
        {
            _tops = new Dictionary<int, Dictionary<long, RatingTop>>();
            _userRatings = new Dictionary<int, Dictionary<long, UserRatings>>();
            _prizes = new Dictionary<long, List<UserPrize>>();
            _tournamentPrizes = new Dictionary<long, TournamentPrize>();
        }

        public RatingType AllianceRatingType
        {
            get
            {
                // With towers enabled, influence is picked when influence is enabled and territory
                // otherwise. With towers disabled, the level rating applies regardless of the
                // influence flag.
                return AppModel.Settings.Features.Towers.Enabled
                    ? AppModel.Settings.Features.Alliance.InfluenceEnabled
                                  ? RatingType.AllianceInfluence
                                  : RatingType.AllianceTerritory
                    : RatingType.AllianceLevel;
            }
        }

        /// <summary>
        /// Returns null when nothing is cached for the period or for the user.
        /// </summary>
        public UserRatings this[long userId, RatingPeriod period]
        {
            get
            {
                UserRatings value = null;
                lock (_syncObject)
                {
                    Dictionary<long, UserRatings> tops;
                    _userRatings.TryGetValue((int)period, out tops);
                    if (tops != null)
                        tops.TryGetValue(userId, out value);
                }
                return value;
            }
        }

        /// <summary>
        /// Returns null when either the period or the type has no cached top; the type is looked up
        /// as a long key.
        /// </summary>
        public RatingTop this[RatingPeriod preiod, RatingType type]
        {
            get
            {
                RatingTop value = null;
                lock (_syncObject)
                {
                    Dictionary<long, RatingTop> tops;
                    _tops.TryGetValue((int)preiod, out tops);
                    if (tops != null)
                        tops.TryGetValue((long)type, out value);
                }
                return value;
            }
        }

        public List<UserPrize> GetPrizes(RatingType ratingType)
        {
            lock (_syncObject)
            {
                List<UserPrize> prizes;
                _prizes.TryGetValue((long)ratingType, out prizes);
                return prizes;
            }
        }

        /// <summary>
        /// Position is a zero-based index: with three cached prizes, positions 0 to 2 return a
        /// prize. Any other position, or a missing list, returns null.
        /// </summary>
        public UserPrize GetPrize(RatingType ratingType, int position)
        {
            var prizes = GetPrizes(ratingType);
            if (prizes != null && position >= 0 && position < prizes.Count)
                return prizes[position];
            return null;
        }

        /// <summary>
        ///     Get prizes for tournament
        /// </summary>
        public TournamentPrize GetTournamentPrizes(int prototypeId)
        {
            lock (_syncObject)
            {
                TournamentPrize prize;
                _tournamentPrizes.TryGetValue(prototypeId, out prize);
                return prize;
            }
        }

        /// <summary>
        /// League ids are one-based: league 1 reads entry 0, and league 0 or any league past the
        /// list end returns null.
        /// </summary>
        public BonusScale GetTournamentUserPrize(int prototypeId, int leagueId)
        {
            lock (_syncObject)
            {
                // Taking the lock again inside GetTournamentPrizes works because a C# lock is
                // reentrant on the same thread.
                var prizes = GetTournamentPrizes(prototypeId);
                if (prizes != null && prizes.UserRatingToBonuses != null)
                {
                    var league = leagueId - 1;
                    if (league >= 0 && league < prizes.UserRatingToBonuses.Count)
                        return prizes.UserRatingToBonuses[league];
                }
                return null;
            }
        }

        /// <summary>
        /// Group ids are one-based like leagues, and the result is the Bonuses of the matching
        /// group entry.
        /// </summary>
        public BonusScale GetTournamentGroupPrize(int prototypeId, int groupId)
        {
            lock (_syncObject)
            {
                var prizes = GetTournamentPrizes(prototypeId);
                if (prizes != null && prizes.GroupRatingBonuses != null)
                {
                    var group = groupId - 1;
                    if (group >= 0 && group < prizes.GroupRatingBonuses.Count)
                        return prizes.GroupRatingBonuses[group].Bonuses;
                }
                return null;
            }
        }

        /// <summary>
        /// With lastIsDefault, a league past the end falls back to the last entry: with four
        /// entries, league id 7 becomes index 3. League ids below 1 still return null.
        /// </summary>
        public BonusScale GetTournamentAlliancePrize(int prototypeId, int leagueId, bool lastIsDefault)
        {
            lock (_syncObject)
            {
                var prizes = GetTournamentPrizes(prototypeId);
                if (prizes != null && prizes.AllianceRatingToBonuses != null)
                {
                    var league = leagueId - 1;
                    if (lastIsDefault && league >= prizes.AllianceRatingToBonuses.Count)
                        league = prizes.AllianceRatingToBonuses.Count - 1;
                    if (league >= 0 && league < prizes.AllianceRatingToBonuses.Count)
                        return prizes.AllianceRatingToBonuses[league];
                }
                return null;
            }
        }

        /// <summary>
        ///     Get prize for user according to position after the tournament ended
        /// </summary>
        public IEnumerable<UserPrize> GetTournamentRatingBonuses(Quest quest, QuestCompletionTournament completion)
        {
            // Returns null when either argument is null, when the user has no rating position, or
            // when the user's league has no bonus scale in the quest.
            if (quest == null || completion == null)
                return null;
            if (completion.UserRatingPosition < 0)
                return null;
            var league = completion.UserLeague - 1;

            if (quest.TournamentUserRatingToBonuses == null || league < 0 || league >= quest.TournamentUserRatingToBonuses.Count)
                return null;

            // The completion position is zero-based, so position 0 is passed to GetNext as 1.
            var index = completion.UserRatingPosition + 1;
            var prize = quest.TournamentUserRatingToBonuses[league];
            return prize.GetNext(index);
        }

        /// <summary>
        /// Replaces any previous list for the type; nothing is merged.
        /// </summary>
        public void UpdatePrizes(long ratingType, List<UserPrize> prizes)
        {
            lock (_syncObject)
            {
                _prizes[ratingType] = prizes;
            }
        }

        public void UpdateTournamentPrizes(int prototypeId, TournamentPrize prize)
        {
            lock (_syncObject)
            {
                _tournamentPrizes[prototypeId] = prize;
            }
        }

        /// <summary>
        /// commandOutput must not be null, since its Tops is read first. The note updates run
        /// outside the rating lock.
        /// </summary>
        public void Update(RatingPeriod period, RatingOutput commandOutput)
        {
            Update(period, commandOutput.Tops);
            AppModel.UserNotes.Update(commandOutput.UserNotes);
            AppModel.UserNotes.Update(commandOutput.AllianceOwners);
            AppModel.AllianceNotes.Update(commandOutput.UserAlliances);
            AppModel.AllianceNotes.Update(commandOutput.AllianceNotes);
        }

        public void Update(RatingPeriod period, RatingType type, RatingTop addedTop)
        {
            lock (_syncObject)
            {
                Dictionary<long, RatingTop> tops;
                // The first top of a period creates that period's inner dictionary. A later top of
                // a known type is merged into the cached one, and a new type is added as it is.
                if (!_tops.TryGetValue((int) period, out tops))
                    _tops.Add((int) period, new Dictionary<long, RatingTop> {{(long) type, addedTop}});
                else
                {
                    RatingTop t;
                    if (tops.TryGetValue((long) type, out t))
                        Merge(t, addedTop);
                    else
                        tops.Add((long) type, addedTop);
                }
            }
        }

        /// <summary>
        /// Stores a separate UserRatings for each period value 0, 1 and 2, all built from the same
        /// reply, replacing whatever that user had before.
        /// </summary>
        public void Update(long userId, UserRatingsOutput commandResult)
        {
            lock (_syncObject)
            {
                for (var i = 0; i <= 2; i++)
                {
                    var period = (RatingPeriod)i;
                    var rating = UserRatings.FromOutput(period, commandResult);
                    Dictionary<long, UserRatings> tops;
                    if (_userRatings.TryGetValue(i, out tops))
                        tops[userId] = rating;
                    else
                        _userRatings.Add(i, new Dictionary<long, UserRatings> { { userId, rating } });
                }
            }

        }

        public void Update(RatingPeriod period, Dictionary<long, RatingTop> tops)
        {
            if (tops == null)
                return;

            // Each key is cast to RatingType and updated on its own, so the lock is taken per
            // entry rather than once for the whole dictionary.
            foreach (var top in tops)
                Update(period, (RatingType)top.Key, top.Value);
        }

        /// <summary>
        /// Runs under the lock held by Update. A matching item gets the new ObjId and Points but
        /// keeps its Time, and an unmatched item is appended. StartPosition and ItemPositions of
        /// other are not copied; ItemPositions is only created empty alongside a missing Items
        /// list.
        /// </summary>
        private void Merge(RatingTop @this, RatingTop other)
        {
            if (other.Items == null)
                return;

            if (@this.Items == null)
            {
                @this.Items = new List<RatingItem>();
                @this.ItemPositions = new List<int>();
            }

            foreach (var otherItem in other.Items)
            {
                var item = @this.Items.Find(i => i.EntityId == otherItem.EntityId);
                if (item == null)
                    @this.Items.Add(otherItem);
                else
                {
                    item.ObjId = otherItem.ObjId;
                    item.Points = otherItem.Points;
                }
            }
        }

        /// <summary>
        /// Empties the four caches here; the user and alliance notes in AppModel are left alone.
        /// </summary>
        public void Clear()
        {
            lock (_syncObject)
            {
                _tops.Clear();
                _userRatings.Clear();
                _prizes.Clear();
                _tournamentPrizes.Clear();
            }
        }

        /// <summary>
        /// Prototype 5 and alliance 42 give 5000042; the multiplication is done in long arithmetic.
        /// </summary>
        public long GetAllianceUsersRatingId(int prototypeId, long allianceId)
        {
            return prototypeId * 1000000L + allianceId;
        }

        /// <summary>
        /// Prototype 5 and league 2 give 5002; the product is computed as int and then widened to
        /// long.
        /// </summary>
        public long GetUserGroupLeagueRatingId(int prototypeId, int league)
        {
            return prototypeId * 1000 + league;
        }

        /// <summary>
        /// Prototype 5 gives 5000, the same value GetUserGroupLeagueRatingId gives for league 0.
        /// </summary>
        public int GetSuperLeagueRatingId(int prototypeId)
        {
            return prototypeId * 1000;
        }

        /// <summary>
        /// Prototype 5 and league 3 give 2000000503.
        /// </summary>
        public RatingType GetAllianceLeagueRatingId(int prototypeId, int leagueId)
        {
            return (RatingType)(MinAllianceLeagueRatingId + prototypeId * 100 + leagueId);
        }

        public RatingType[] GetTournamentsAllianceRatingIds(int prototypeId)
        {
            return GetRatingsTypes(prototypeId, LeaguesCount, GetAllianceLeagueRatingId);
        }

        /// <summary>
        /// Prototype 5 and league 3 give 503.
        /// </summary>
        public RatingType GetUserLeagueRatingId(int prototypeId, int leagueId)
        {
            return (RatingType)(prototypeId * 100 + leagueId);
        }

        public RatingType[] GetUserLeagueRatingIds(int prototypeId)
        {
            return GetRatingsTypes(prototypeId, LeaguesCount, GetUserLeagueRatingId);
        }

        /// <summary>
        /// Calls the selector with leagues 1 to leaguesCount in order; for user leagues of
        /// prototype 5 this yields 501 through 506.
        /// </summary>
        private static RatingType[] GetRatingsTypes(int prototypeId, int leaguesCount, Func<int, int, RatingType> selector)
        {
            var ratingTypes = new RatingType[leaguesCount];
            for (var i = 0; i < leaguesCount; i++)
                ratingTypes[i] = selector(prototypeId, i + 1);
            return ratingTypes;
        }
    }
}
