/*
 * Base view model for one row of a ratings list: it holds bindable strings, flags and indexes,
 * plus protected helpers that a derived row calls to fill them from points, a place and prize
 * data. AwardState is a bit mask of ShowFlags that builds up across calls. SetPlaceMode, SetPrize
 * and SetQuestBonuses OR bits into it, and SetPrize can also clear the gold and gem-chest bits, so
 * the final state depends on the order in which the helpers run. Places are 1-based throughout,
 * and in SetPrize a place of zero means there is no place.
 */
using System;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
    public class RatingItemsBaseContext : SimpleContext
    {
        #region Consts

        protected const int MaxGlboalRatingPlace = 10000;
        protected const int MaxOwnRatingPlace = 999;

        #endregion

        #region Subtypes

        /// <summary>
        /// Bits combined into AwardState; each value is a distinct power of two, so several awards
        /// can be shown at once, e.g. Cup | GoldMoney = 1 | 4 = 5.
        /// </summary>
        [Flags]
        public enum ShowFlags
        {
            None = 0,
            Cup = 1 << 0,
            Bonus = 1 << 1,
            GoldMoney = 1 << 2,
            GemChest = 1 << 3,
            SkillPoints = 1 << 4
        }

        public enum RatingIcon
        {
            Attack,
            Defense,
            Robber,
            Raid
        }

        #endregion

        #region Properties

        public readonly StringProperty Points = new StringProperty();
        public readonly StringProperty Bonus = new StringProperty();
        public readonly StringProperty GoldMoneyValue = new StringProperty();
        public readonly StringProperty SkillPointsValue = new StringProperty();
        public readonly StringProperty GemChestCount = new StringProperty();
        public readonly StringProperty PlaceNumber = new StringProperty();
        public readonly BoolProperty HasEffects = new BoolProperty();
        public readonly IntProperty GemChestIndex = new IntProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty PlaceIndex = new IntProperty();
        /// <summary>
        /// Holds a ShowFlags mask as an int; the helpers only set or clear single bits and never
        /// reset the whole value, so bits from earlier calls stay unless a helper clears them.
        /// </summary>
        public readonly IntProperty AwardState = new IntProperty();

        #endregion

        #region Initialization

        protected virtual void SetCorrectPointsValue(long points)
        {
            Points.Set(GetCorrectPointsValue(points));
        }

        /// <summary>
        /// Shortens to thousands with one decimal only when the rounded value is above 1: 1500
        /// becomes 1.5 followed by the localized thousand suffix, while 999 rounds to 1.0, is not
        /// above 1, and is shown as 999; 1040 also rounds to 1.0 and stays unshortened.
        /// </summary>
        protected virtual string GetCorrectPointsValue(long points)
        {
            double pointsThousand = points;
            pointsThousand = Math.Round(pointsThousand / 1000, 1);
            return pointsThousand > 1 ?
                    string.Format("{0}{1}", pointsThousand, Localizer.Instance.Localize("command-shortening-thousand"))
                : string.Format("{0}", points);
        }

        /// <summary>
        /// Only places 1 to 3 get the cup bit and a zero-based PlaceIndex (place 2 gives index 1);
        /// other places leave both untouched, so the cup bit is never cleared here.
        /// </summary>
        protected virtual void SetPlaceMode(int place)
        {
            if (place >= 1 &&
                place <= 3)
            {
                AwardState.Set(AwardState.Value | (int)ShowFlags.Cup);
                PlaceIndex.Set(place - 1);
            }
        }

        /// <summary>
        /// Looks up the weekly prize for a 1-based place at zero-based index place - 1; place 0
        /// returns before the lookup, so index -1 is never requested.
        /// </summary>
        protected void SetPrize(int place)
        {
            if (place == 0)
            {
                return;
            }

            var prize = StaticData.GetWeeklyRatingGoldMoneyPrize(place - 1);
            // With no prize for this place, the displayed texts are blanked but the AwardState
            // bits are left as they were.
            if (prize == null)
            {
                GoldMoneyValue.Set(string.Empty);
                GemChestCount.Set(string.Empty);
                return;
            }

            if (prize.Resources != null)
            {
                if (prize.Resources.GoldMoney > 0)
                {
                    AwardState.Set(AwardState.Value | (int)ShowFlags.GoldMoney);
                    GoldMoneyValue.Set(prize.Resources.GoldMoney);
                }
                else
                {
                    AwardState.Set(AwardState.Value & ~(int)ShowFlags.GoldMoney);
                }
            }

            if (prize.BlackMarketItems != null)
            {
                var hasGemChest = false;
                foreach (var item in prize.BlackMarketItems)
                {
                    // Item keys from 405 to 411 are treated as gem chests, and GemChestIndex is
                    // the offset into that range, so key 407 gives index 2.
                    if (item.Key >= 405 && item.Key <= 411)
                    {
                        AwardState.Set(AwardState.Value | (int)ShowFlags.GemChest);
                        GemChestCount.Set(item.Value);
                        GemChestIndex.Set(item.Key - 405);
                        hasGemChest = true;
                    }
                    else if (!hasGemChest)
                    {
                        AwardState.Set(AwardState.Value & ~(int)ShowFlags.GemChest);
                    }
                }
            }
        }

        /// <summary>
        /// Adds quest bonus awards on top of whatever AwardState already holds; unlike SetPrize it
        /// only sets bits, never clears them, and never updates GemChestIndex.
        /// </summary>
        protected void SetQuestBonuses(UserPrize bonuses)
        {
            if (bonuses == null)
            {
                return;
            }

            if (bonuses.Resources != null && bonuses.Resources.GoldMoney > 0)
            {
                AwardState.Set(AwardState.Value | (int)ShowFlags.GoldMoney);
                GoldMoneyValue.Set(bonuses.Resources.GoldMoney);
            }

            if (bonuses.BlackMarketItems != null)
            {
                foreach (var item in bonuses.BlackMarketItems)
                {
                    if (item.Key >= 405 && item.Key <= 411)
                    {
                        AwardState.Set(AwardState.Value | (int)ShowFlags.GemChest);
                        GemChestCount.Set(item.Value);
                    }
                }
            }

            if (bonuses.SkillPoints > 0)
            {
                AwardState.Set(AwardState.Value | (int)ShowFlags.SkillPoints);
                SkillPointsValue.Set(bonuses.SkillPoints);
            }
        }

        protected void SetRatingIcon(int index)
        {
            IconIndex.Set(index);
        }

        /// <summary>
        /// Shows effects when the user's alliance tactics report any active effect for the given
        /// alliance id; a null result and an empty result both count as none.
        /// </summary>
        protected void SetEffectsInfo(UserReadGuard user, long allianceId)
        {
            HasEffects.Set(!user.Alliance.Tactics.GetActiveEffects(allianceId).IsNullOrEmpty());
        }

        #endregion
    }
}
