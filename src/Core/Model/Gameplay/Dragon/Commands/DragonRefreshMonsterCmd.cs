/*
 * Refreshes the dragon's monster. PreEdit snapshots the fields that Undo restores, starts or
 * completes the hit refresh timer, and runs BuildMonster. When every hit is used, BuildMonster
 * credits points for the finished monster and sets a new max health, within a daily fight limit.
 * Edit then takes the hits, monster id and refresh time from the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Dragon.Commands
{
    public class DragonRefreshMonsterCmd : UserEditCmd<DragonRefreshMonsterCmd.Output>
    {
        /// <summary>
        /// Snapshot taken at the start of PreEdit; _prevHotRefreshTime holds the previous
        /// HitsRefreshTime.
        /// </summary>
        private int _prevMonsterId;
        private int _prevHitsCount;
        private int _prevFightsCount;
        private double _prevPointsCount;
        private double _prevMonsterMaxHealth;
        private DateTime? _prevHotRefreshTime;
        private DateTime? _prevLastRefreshTime;

        public DragonRefreshMonsterCmd()
        {
            Init("Dragon.RefreshMonster");
        }

        protected override void PreEdit(UserEditGuard user)
        {
            _prevMonsterId = user.Dragon.MonsterId;
            _prevHitsCount = user.Dragon.HitsCount;
            _prevFightsCount = user.Dragon.TodayFightsCount;
            _prevPointsCount = user.Dragon.Points;
            _prevMonsterMaxHealth = user.Dragon.MonsterMaxHealth;
            _prevHotRefreshTime = user.Dragon.HitsRefreshTime;
            _prevLastRefreshTime = user.Dragon.LastRefreshTime;

            // When out of hits with no timer running, a timer starts. It lasts the configured
            // hours scaled by the DragonHitRefreshTime effect and counts from server UtcNow.
            if (user.Dragon.HitsCount <= 0)
            {
                if (user.Dragon.HitsRefreshTime == null)
                {
                    TimeSpan dragonHitTimeSpan = TimeSpan.FromHours(AppModel.Settings.Features.Dragon.HitsRefreshTimeInHours);
                    double dragonHitTimeFactor = user.Effect.GetPowerEffect(EffectTypeId.DragonHitRefreshTime);
                    long dragonHitConstructionTicks = ConstructionData.GetConstructionTicks3(dragonHitTimeSpan, dragonHitTimeFactor);
                    user.Dragon.HitsRefreshTime = AppModel.ServerTime.UtcNow.AddTicks(dragonHitConstructionTicks);
                }
            }

            DateTime? hitsRefreshTime = user.Dragon.HitsRefreshTime;
            // Hits refill only once the timer is at or before normalization time. Example: a
            // refresh time of 10:00 with normalization at 10:05 sets hits to MaxHits and clears
            // the timer.
            if (user.Dragon.HitsCount <= 0 && hitsRefreshTime.HasValue && hitsRefreshTime.Value <= user.Normalization.Time)
            {
                user.Dragon.HitsCount = AppModel.Settings.Features.Dragon.MaxHits;
                user.Dragon.HitsRefreshTime = null;
            }

            BuildMonster(user);

            user.Dragon.OnChanged.Enqueue();
        }

        protected override void Edit(UserEditGuard user, Output output)
        {
            // Hits are replaced only when the server sends them, but HitsRefreshTime is always
            // overwritten, even with null.
            if (output.Hits != null)
            {
                user.Dragon.SetHits(output.Hits);
            }

            user.Dragon.MonsterId = output.MonsterId;
            user.Dragon.HitsRefreshTime = output.HitsRefreshTime;

            user.Dragon.OnChanged.Enqueue();
        }

        protected override bool Undo(UserEditGuard user)
        {
            user.Dragon.MonsterId = _prevMonsterId;
            user.Dragon.HitsCount = _prevHitsCount;
            user.Dragon.TodayFightsCount = _prevFightsCount;
            user.Dragon.Points = _prevPointsCount;
            user.Dragon.MonsterMaxHealth = _prevMonsterMaxHealth;
            user.Dragon.HitsRefreshTime = _prevHotRefreshTime;
            user.Dragon.LastRefreshTime = _prevLastRefreshTime;

            user.Dragon.OnChanged.Enqueue();
            return false;
        }

        private void BuildMonster(UserEditGuard user)
        {
            // The daily fight count resets when the last refresh fell on a different UTC date from
            // the server's current date.
            DateTime? lastRefreshTime = user.Dragon.LastRefreshTime;
            if (lastRefreshTime != null)
            {
                if (lastRefreshTime.Value.Date != AppModel.ServerTime.UtcNow.Date)
                {
                    user.Dragon.TodayFightsCount = 0;
                }
            }

            // All() is true for an empty Hits list, so that also counts as a finished monster.
            // Example: max health 1000 and coefficient 0.1 give 100 points, which are added and
            // reported to global events.
            if (user.Dragon.Hits.All(x => x.Used) && user.Dragon.TodayFightsCount < AppModel.Settings.Features.Dragon.MaxFightsPerDay)
            {
                double score = user.Dragon.MonsterMaxHealth*AppModel.Settings.Features.Dragon.MonsterLastHitPowerCoef;

                user.Dragon.Points += score;
                
                user.GlobalEvents.DragonMonsterHit(score);

                user.Dragon.MonsterMaxHealth = GetMonsterMaxHealth(user);
                user.Dragon.LastRefreshTime = AppModel.ServerTime.UtcNow;

                user.Dragon.TodayFightsCount++;
            }
        }

        /// <summary>
        /// The effect is a percentage: a base of 1000 with an effect of 20 gives 1000 × 1.2 = 1200.
        /// </summary>
        private static double GetMonsterMaxHealth(UserEditGuard user)
        {
            double dragonPointsEffect = user.Effect.GetPowerEffect(EffectTypeId.DragonPoints);
            return AppModel.Settings.Features.Dragon.MonsterMaxHealth * (1 + dragonPointsEffect / 100);
        }

        /// <summary>
        /// Server reply under the JSON keys s, j and m.
        /// </summary>
        public class Output
        {
            [JsonAttribute("s")]
            public List<Hit> Hits;

            [JsonAttribute("j")]
            public DateTime? HitsRefreshTime;

            [JsonAttribute("m")]
            public int MonsterId;
        }
    }
}
