/*
 * Fills one black-market list entry for a temporary sector skin from a TempSkinData pair of skin
 * and count, and lets the player activate that skin. Set must run first: it stores the skin and
 * writes the inherited title, defence bonus, type id and bonus list, plus the count and the two
 * active flags. OnUseSkin later reads the stored skin's template id.
 */
using System;
using System.Linq;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Military.Forms.TemporarySkinInfo;
using Assets.Core.ViewModel.Common.Misc;
using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;
    
namespace Assets.Mobile.ViewModel.Military.Forms.BlackMarket
{
    public class TempSkinStoreItemContext : TemporarySkinBaseContext, ISettableContext2<TempSkinData>
    {
        /// <summary>
        /// Stored by Set and read by OnUseSkin, so the entry must be set before the use action
        /// fires.
        /// </summary>
        private Core.Model.Gameplay.SectorScene.TemporarySkin _skin;

        public readonly BoolProperty IsActive = new BoolProperty();
        public readonly BoolProperty HasActiveSkin = new BoolProperty();
        public readonly IntProperty Quantity = new IntProperty();

        public void Set(Core.Model.Gameplay.UserReadGuard user, TempSkinData value)
        {
            // A missing skin fails here, before any property is touched.
            if (value.Skin == null)
            {
                throw new ArgumentException("TemporarySkin required.");
            }

            _skin = value.Skin;

            var skinInfo = StaticData.Current.SectorSkinTypes.FirstOrDefault(s => s.Id == _skin.SkinTypeId);

            // If the skin type is not in static data, Title and DefBonusValue keep whatever they
            // held before, while the remaining properties are still set.
            if (skinInfo != null)
            {
                // Effect duration is stored in seconds; for example, 3600 becomes a one-hour
                // TimeSpan, shown in full format inside the header.
                var timeNeeded = TimeSpan.FromSeconds(value.Skin.SkinEffectInfo.TimeSeconds);

                var titleText = Localizer.Instance.Localize("controls-blackMarketTempSkinItem-headerFormat");
                Title.SetFormat(titleText, skinInfo.NameLocalized, FormatHelper.GetDateTimeString(timeNeeded, DateFormatModes.Full));
                // An absent defence bonus clears the text to empty; otherwise the number is
                // formatted with invariant culture, independent of the device locale.
                DefBonusValue.Set(!skinInfo.DefenceBonusPoints.HasValue ? String.Empty : skinInfo.DefenceBonusPoints.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            SkinTypeId.Set(_skin.SkinTypeId);
            Quantity.Set(value.Count);

            Bonuses.Set(AppViewModel<ITemporarySectorSkinHelper>.Impl.GetBonuses(value.Skin));

            HasActiveSkin.Set(Mobile.ViewModel.Military.Helpers.TemporarySectorSkinHelper.HasActiveSkin(user));
            // True only when the user's sector has skin data and its current skin type equals this
            // entry's type.
            IsActive.Set(user.Sector.SkinData != null && _skin.SkinTypeId == user.Sector.SkinData.CurrentSkinTypeId);
        }

        public void OnUseSkin()
        {
            new ActivateTemporarySkinCmd(_skin.SkinTemplateId).Execute();
        }
    }
}
