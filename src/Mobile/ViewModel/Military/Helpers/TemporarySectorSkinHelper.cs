/*
 * Collects the temporary sector skins a user can see and turns a skin's effects into bonus entries
 * for display. Owned skins come from the sector's skin boxes and keep their counts. Offered skins
 * come from the prizes of first-deposit quests. GetSkins lists the owned skins first and then adds
 * offered skins whose template id is not yet in the list. The static checks build on the same
 * sources, and OpenTemporarySkinInfoForm hands a chosen skin to the info form.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Military.Forms.TemporarySkinInfo;

namespace Assets.Mobile.ViewModel.Military.Helpers
{
    public partial class TemporarySectorSkinHelper : ITemporarySectorSkinHelper
    {
        /// <summary>
        /// True only when the sector has temporary skin data and that data holds a current active
        /// skin.
        /// </summary>
        public static bool HasActiveSkin(UserReadGuard user)
        {
            return user.Sector.TempSkinData != null &&
                   user.Sector.TempSkinData.CurrentActiveSkin != null;
        }

        /// <summary>
        /// Offered skins are matched by SkinTypeId here, while the offer list itself removes
        /// duplicates by SkinTemplateId.
        /// </summary>
        public static bool HasOfferWithSkin(UserReadGuard user, int skinTypeId)
        {
            var skins = GetSkinsInOffers(user);
            return skins.FirstOrDefault(s => s.Skin.SkinTypeId == skinTypeId) != null;
        }

        /// <summary>
        /// A null box collection counts as owning nothing.
        /// </summary>
        public static bool HasBoughtSkin(UserReadGuard user, int skinTypeId)
        {
            var skins = user.Sector.GetTemporarlySkinBoxes();
            if (skins == null)
                return false;
            return skins.Any(s => s.Skin.SkinTypeId == skinTypeId);
        }

        /// <summary>
        /// Builds the main effect and its additional effects into one array, then splits it by
        /// whether each effect has a periodic action. With two additional effects the array has
        /// length 3: the main effect at index 0 and the others at 1 and 2. Periodic troop bonuses
        /// come before regular effect bonuses in the result.
        /// </summary>
        public IEnumerable<ITemporarySkinEffectData> GetBonuses(TemporarySkin skin)
        {
            var effects = new EffectInfo[skin.AdditionalEffectInfos.Count + 1];
            effects[0] = skin.SkinEffectInfo;
            skin.AdditionalEffectInfos.CopyTo(0, effects, 1, skin.AdditionalEffectInfos.Count);
            var periodicBonuses = GetPeriodicBonuses(effects.Where(x =>
                x.PeriodicAction != null));
            var regularBonuses = GetRegularBonuses(effects.Where(x => x.PeriodicAction == null));
            return periodicBonuses.Concat(regularBonuses);
        }

        /// <summary>
        /// Owned skins are filled first, so an offered skin with the same template id as an owned
        /// one is dropped by the duplicate check in FillSkinsInOffers.
        /// </summary>
        public IEnumerable<TempSkinData> GetSkins(UserReadGuard user)
        {
            var data = new List<TempSkinData>();
            FillBoughtSkins(user, ref data);
            FillSkinsInOffers(user, ref data);
            return data;
        }

        /// <summary>
        /// Each entry carries the box count.
        /// </summary>
        public List<TempSkinData> GetBoughtSkins(UserReadGuard user)
        {
            var data = new List<TempSkinData>();
            FillBoughtSkins(user, ref data);
            return data;
        }

        /// <summary>
        /// Entries built from offers carry only the skin, so their Count keeps its default value.
        /// </summary>
        public static List<TempSkinData> GetSkinsInOffers(UserReadGuard user)
        {
            var data = new List<TempSkinData>();
            FillSkinsInOffers(user, ref data);
            return data;
        }

        /// <summary>
        /// Replaces a null list with a new one before adding, and adds nothing when the sector
        /// returns no boxes.
        /// </summary>
        private static void FillBoughtSkins(UserReadGuard user, ref List<TempSkinData> data)
        {
            var skins = user.Sector.GetTemporarlySkinBoxes();
            if (data == null)
                data = new List<TempSkinData>();
            if (skins == null)
                return;
            foreach (var skin in skins)
            {
                data.Add(new TempSkinData {Skin = skin.Skin, Count = skin.Count});
            }
        }

        /// <summary>
        /// Prizes that are null or have no temporary skins are skipped. A skin is added only once
        /// per template id across every quest and any entries already in the list.
        /// </summary>
        private static void FillSkinsInOffers(UserReadGuard user, ref List<TempSkinData> data)
        {
            var questStates = user.Quests.GetFirstDepositStates();
            foreach (var questState in questStates)
            {
                var prize = user.Quests.GetBonuses(questState);
                if (prize == null || prize.TemporarySkins == null)
                    continue;
                foreach (var tempSkin in prize.TemporarySkins)
                {
                    if (data.Any(s => s.Skin.SkinTemplateId == tempSkin.SkinTemplateId))
                        continue;
                    data.Add(new TempSkinData {Skin = tempSkin});
                }
            }
        }

        /// <summary>
        /// A null skin opens nothing.
        /// </summary>
        public void OpenTemporarySkinInfoForm(TemporarySkin sectorSkinType)
        {
            if (sectorSkinType == null)
                return;
            AppViewModel.Forms.Open(FormType.TemporarySkinInfoForm,
                new TemporarySkinInfoFormContext.State { Skin = sectorSkinType });
        }

        private static IEnumerable<ITemporarySkinEffectData> GetPeriodicBonuses(
            IEnumerable<EffectInfo> collection)
        {
            // One entry per troop type that a periodic troops action gives.
            foreach (var effect in collection)
            {
                // Periodic effects without a troops action produce no entries.
                var troopsAction = effect.PeriodicAction.TroopsAction;
                if (troopsAction == null)
                    continue;
                // Gives one entry for each troop type, with its quantity and the action type of
                // the whole troops action.
                foreach (var troop in troopsAction.Troops.CountByType)
                {
                    yield return new PeriodicTroopsData
                    {
                        TroopTypeId = troop.Key,
                        Quantity = troop.Value,
                        ActionType = troopsAction.ActionTypeId
                    };
                }
            }
        }

        /// <summary>
        /// One entry per effect, carrying only its type id and power.
        /// </summary>
        private static IEnumerable<ITemporarySkinEffectData> GetRegularBonuses(
            IEnumerable<EffectInfo> collection)
        {
            foreach (var effect in collection)
            {
                yield return new RegularEffectData
                {
                    EffectId = effect.TypeId,
                    Power = effect.Power
                };
            }
        }
    }
}
