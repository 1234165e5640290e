/*
 * Fills a temporary-skin info view from one of three sources: the current user's active skin, a
 * saved user note, or a bare skin definition. Set checks them in that order and uses only the
 * first that applies; if none applies, nothing is written. Each branch looks up the skin type in
 * static data and returns early, leaving every property unchanged, when the type is unknown. The
 * branches differ in how they get Duration and Bonuses, using the two GetBonuses overloads to turn
 * effect items into bonus entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Military.Forms.TemporarySkinInfo;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.ViewModel.Common.Misc;
using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;
    
namespace Assets.Mobile.ViewModel.Military.Forms.BlackMarket
{
    public class TemporarySkinInfoContext : TemporarySkinBaseContext, ISettableContext2<TemporarySkinInfoContext.Info>
    {
        public readonly StringProperty Duration = new StringProperty();

        /// <summary>
        /// Input for Set, where UseCurrentUser takes precedence over Note, and Note over Skin.
        /// </summary>
        public class Info
        {
            public bool UseCurrentUser;
            public UserNote Note;
            public Core.Model.Gameplay.SectorScene.TemporarySkin Skin;
        }

        public void Set(Core.Model.Gameplay.UserReadGuard user, Info value)
        {
            // This branch reads user.Sector.SkinData without a null check, so it expects the user
            // to currently have sector skin data.
            if (value.UseCurrentUser)
            {
                var skinInfo =
                    Assets.Core.Model.Gameplay.Static.StaticData.Current.SectorSkinTypes.FirstOrDefault(
                        s => s.Id == user.Sector.SkinData.CurrentSkinTypeId);
                if (skinInfo == null)
                {
                    return;
                }

                SkinTypeId.Set(user.Sector.SkinData.CurrentSkinTypeId);

                // The remaining lifetime of the first active TemporarySectorSkin effect becomes
                // the duration; with no such effect the field is cleared.
                var effect = user.Effect.GetActiveEffects(user.Id).FirstOrDefault(ei => ei.TypeId == Core.Model.Gameplay.Effects.EffectTypeId.TemporarySectorSkin);

                Duration.Set(effect != null ? FormatHelper.GetDateTimeString(effect.ActiveState.LifeTime, DateFormatModes.Full) : string.Empty);

                // When the skin type has no defence bonus, DefBonusValue keeps its previous value
                // instead of being cleared; the same holds in the other two branches.
                if (skinInfo.DefenceBonusPoints.HasValue)
                {
                    DefBonusValue.Set(skinInfo.DefenceBonusPoints.Value);
                }

                // Only active effects whose source is TemporarySector count as skin bonuses;
                // effects with no source are skipped.
                Bonuses.Set(GetBonuses(user.Effect.GetActiveEffects(user.Id).Where(ei => ei.Source.HasValue && ei.Source.Value == Core.Model.Gameplay.Effects.EffectSource.TemporarySector)));
            }
            else if (value.Note != null)
            {
                var skinInfo =
                    StaticData.Current.SectorSkinTypes.FirstOrDefault(
                        s => s.Id == value.Note.SectorSkinId);
                if (skinInfo == null)
                {
                    return;
                }

                SkinTypeId.Set(value.Note.SectorSkinId);

                // A note carries no remaining time here, so the duration is always blank.
                Duration.Set(string.Empty);

                if (skinInfo.DefenceBonusPoints.HasValue)
                {
                    DefBonusValue.Set(skinInfo.DefenceBonusPoints.Value);
                }

                // Note effect items pass the same TemporarySector source filter and go through the
                // LightEffectItem overload, which takes power from the item itself.
                Bonuses.Set(GetBonuses(value.Note.EffectItems.Where(ei => ei.Source.HasValue && ei.Source.Value == EffectSource.TemporarySector)));
            }
            else if (value.Skin != null)
            {
                var skinInfo =
                    StaticData.Current.SectorSkinTypes.FirstOrDefault(
                        s => s.Id == value.Skin.SkinTypeId);
                
                if (skinInfo == null)
                {
                    return;
                }

                SkinTypeId.Set(value.Skin.SkinTypeId);

                // Full effect length from the skin definition; for example, 86400 seconds is shown
                // as one day.
                Duration.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(value.Skin.SkinEffectInfo.TimeSeconds), DateFormatModes.Full));

                if (skinInfo.DefenceBonusPoints.HasValue)
                {
                    DefBonusValue.Set(skinInfo.DefenceBonusPoints.Value);
                }

                // Without a registered skin helper, the bonus list is set to null.
                Bonuses.Set(AppViewModel<ITemporarySectorSkinHelper>.Impl != null ? AppViewModel<ITemporarySectorSkinHelper>.Impl.GetBonuses(value.Skin) : null);
            }
        }

        /// <summary>
        /// Yields one entry per effect item, with the item's power; lazy, so it runs when Bonuses
        /// enumerates it.
        /// </summary>
        protected IEnumerable<ITemporarySkinEffectData> GetBonuses(IEnumerable<LightEffectItem> effects)
        {
            foreach (var item in effects)
            {
                yield return new RegularEffectData { EffectId = item.TypeId, Power = item.Power };
            }
        }

        /// <summary>
        /// Same as the LightEffectItem overload, for full effect items from the user's active
        /// effects, with the power of their active state.
        /// </summary>
        protected IEnumerable<ITemporarySkinEffectData> GetBonuses(IEnumerable<EffectItem> effects)
        {
            foreach (var item in effects)
            {
                yield return new RegularEffectData { EffectId = item.TypeId, Power = item.ActiveState.Power };
            }
        }
    }
}
