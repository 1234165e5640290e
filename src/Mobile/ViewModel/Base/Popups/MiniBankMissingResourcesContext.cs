/*
 * Drives the popup shown when a price cannot be paid. It works out what is still missing, picks a
 * kind and a shop category from the first missing amount, fills the texts and resource-pack
 * offers, and on OK opens the form where that kind can be obtained. SetInfo does the first pass
 * and stores the kind and category. Refreshes on normalization recompute the missing amounts and
 * packs but keep that kind and category. Whenever nothing is missing any more, the popup closes
 * itself and runs the OK callback. FillText reads the stored kind, while the click handler
 * recomputes it from fresh user data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Dragon;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ResourceItems;
using Assets.Mobile.ViewModel.Base.Forms.Bioreactor;
using Assets.Mobile.ViewModel.Base.Forms.Dragon;
using Assets.Mobile.ViewModel.Base.Forms.Gems;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class MiniBankMissingResourcesContext : MiniBankContext<MiniBankMissingResourcesContext.State>
    {
        #region api

        /// <summary>
        /// Adds the dragon-resource price, dragon points and display mode to the base state. These
        /// are readonly for the popup's life, while missing base resources are recomputed from
        /// Price on every refresh.
        /// </summary>
        public class State : BaseState
        {
            public readonly DragonResources DragonResourcesPrice;
            public readonly double DragonPoints;
            public readonly MissingResourcesMode Mode;

            /// <summary>
            /// Passes no bool callback, no deadline and no button text to the base.
            /// </summary>
            public State(Params data) : base(data.Price, data.AdditionalRes, data.OnOkCallback, null, null,
                data.DescriptionText)
            {
                Mode = data.Mode;
                DragonResourcesPrice = data.DragonResources;
                DragonPoints = data.DragonPoints;
            }

            public struct Params
            {
                public MissingResourcesMode Mode;
                public Resources Price;
                public DragonResources DragonResources;
                public AdditionalResources AdditionalRes;
                public Action OnOkCallback;
                public double DragonPoints;
                public string DescriptionText;
            }
        }

        /// <summary>
        /// Resource-pack offers for the missing resource, refilled by SetResourcePacks on the first
        /// pass and on each refresh.
        /// </summary>
        public readonly ContextList<BlackMarketResourcesItemsContext> ResourcePacksList =
            new ContextList<BlackMarketResourcesItemsContext>();

        #endregion

        #region internal

        private KindIds _kindId;
        /// <summary>
        /// -1 means no category has been computed yet; GetIfHasItems checks for it before looking
        /// up bought resources.
        /// </summary>
        private Categories _category = (Categories) (-1);

        /// <summary>
        /// Only a missing amount whose resource type is in this set gets pack offers;
        /// SetResourcePacksOffers returns null for any other type.
        /// </summary>
        private readonly Core.Model.Gameplay.Common.ResourceTypeId[] _resTypesWithPacks = new[]
        {
            Core.Model.Gameplay.Common.ResourceTypeId.Money,
            Core.Model.Gameplay.Common.ResourceTypeId.Titanite,
            Core.Model.Gameplay.Common.ResourceTypeId.Uranium
        };

        /// <summary>
        /// The black market item-change event is always subscribed. Refreshing on normalization is
        /// enabled only when a base price exists to recompute missing amounts from.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
            
            if (CurrentState != null && CurrentState.Price != null)
                Subscriber.EnableOnNormalized();
        }

        /// <summary>
        /// Recomputes the shortfall from the stored price, shows it with the additional resources
        /// and rebuilds the packs. The kind and category from SetInfo are not recomputed here. If
        /// the shortfall has been covered in the meantime, the popup closes and the OK callback
        /// runs.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            var price = GetPrice(user, CurrentState.Price);

            Resources.Set(user, price, additionalResources: CurrentState.AdditionalRes);
            SetResourcePacks(user, price);

            TryClosePopup(price);
        }

        /// <summary>
        /// Virtual so a subclass can fill the list differently; the default passes the state's mode
        /// to SetResourcePacksOffers.
        /// </summary>
        protected virtual void SetResourcePacks(UserReadGuard user, Resources missingResources)
        {
            ResourcePacksList.Set(SetResourcePacksOffers(user, missingResources, CurrentState.Mode));
        }

        /// <summary>
        /// The first pass. If nothing is missing, the popup closes at once, the OK callback runs
        /// and the rest is skipped.
        /// </summary>
        protected override void SetInfo(UserReadGuard user)
        {
            var missingResources = MiniBankHelper.GetMissingResources(user, CurrentState.Price);

            if (TryClosePopup(missingResources)) return;

            SetKindAndCategory(missingResources);

            DragonResources.Set(CurrentState.DragonResourcesPrice, dragonPoints: CurrentState.DragonPoints);
            SetResourcePacks(user, missingResources);
        }

        /// <summary>
        /// Returns null when the mode is the enum's default value, or when a missing amount's
        /// resource type is not money, titanite or uranium. Because &amp;&amp; binds tighter than
        /// ||, a null missingResources with a non-default mode still goes on to the provider.
        /// Otherwise it takes pack parameters for the missing amount from the black market provider
        /// and sets list-index flags on them before returning them.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> SetResourcePacksOffers(UserReadGuard user,
            Resources missingResources,
            MissingResourcesMode mode)
        {
            if (mode == default(MissingResourcesMode) || missingResources != null &&
                !_resTypesWithPacks.Contains(missingResources.ToResourcesType()))
                return null;

            var items =
                BlackMarketItemsProvider.GetResPackItemsParametersList(user, missingResources).ToList();
            BlackMarketItemsProvider.SetListIndexFlag(items);

            return items;
        }

        /// <summary>
        /// Ignores the price argument and always recomputes from CurrentState.Price, so the result
        /// is what the user still lacks rather than the full price.
        /// </summary>
        protected override Resources GetPrice(UserReadGuard user, Resources price)
        {
            return MiniBankHelper.GetMissingResources(user, CurrentState.Price);
        }

        protected override void FillText(UserReadGuard user, out string descriptionText, out string buttonText)
        {
            switch (_kindId)
            {
                case KindIds.Resources:
                case KindIds.ConstructionBlocks:
                case KindIds.UpgradeItems:
                case KindIds.Biochips:
                    // UpgradeItems also reaches this branch, but GetIfHasItems returns false for
                    // it, so it always gets the black-market texts below.
                    if (GetIfHasItems(user, _kindId))
                    {
                        buttonText = "popups-purchaseConfirmationContext-goToMyitems";
                        descriptionText = CurrentState.Mode == MissingResourcesMode.ShortenedInfo
                            ? "popups-purchaseConfirmationContext-notEnoughResourcesGoToMyitems-shortVariant"
                            : "popups-purchaseConfirmationContext-notEnoughResourcesGoToMyitems";
                    }
                    else if (_kindId == KindIds.Biochips)
                    {
                        buttonText = "forms-common-buttonToBioreachtor";
                        descriptionText = "popups-MissingGoldMoneyPopup-notEnoughBiochips";
                    }
                    else
                    {
                        buttonText = "popups-MissingGoldMoneyPopup-buttonToBlackMarket";
                        descriptionText = CurrentState.Mode == MissingResourcesMode.ShortenedInfo
                            ? "popups-MissingGoldMoneyPopup-notEnoughResources-shortVariant"
                            : "popups-MissingGoldMoneyPopup-notEnoughResources";
                    }

                    break;
                case KindIds.GoldMoney:
                    buttonText = "forms-common-buttonToBank";
                    descriptionText = "popups-MissingGoldMoneyPopup-notEnoughGoldMoney";
                    break;
                case KindIds.BlackCrystals:
                    buttonText = "global-app_ok";
                    descriptionText = "popups-MissingGoldMoneyPopup-notEnoughBlackCrystals";
                    break;
                case KindIds.DragonResources:
                    // The button leads to battles only when dragon points are part of the price.
                    // The description speaks of dragon resources when a dragon-resource amount is
                    // nonzero or no positive points are asked for. E.g. points 5 with no
                    // dragon-resource price gives the goToBattles button and the not-enough-points
                    // text.
                    buttonText = !MathHelper.IsZero(CurrentState.DragonPoints)
                        ? "popup-dragonAbilityInfo-notEnoughPoints-goToBattles"
                        : "global-app_ok";
                    descriptionText = (CurrentState.DragonResourcesPrice != null &&
                                       !MathHelper.IsZero(CurrentState.DragonResourcesPrice.GetAny()) ||
                                       !MathHelper.IsGreaterThanZero(CurrentState.DragonPoints))
                        ? "popup-dragonAbilityInfo-notEnoughDragonResources"
                        : "popup-dragonAbilityInfo-notEnoughPoints";
                    break;
                default:
                    buttonText = "global-app_ok";
                    descriptionText = "model-logic-errorManager-notEnoughResources";
                    break;
            }

            if (!string.IsNullOrEmpty(buttonText)) buttonText = Localizer.Instance.Localize(buttonText);
            if (!string.IsNullOrEmpty(descriptionText)) descriptionText = Localizer.Instance.Localize(descriptionText);
        }

        #endregion

        #region external

        private void SetKindAndCategory(Resources missingResources)
        {
            _kindId = GetKindId(missingResources, CurrentState.DragonResourcesPrice, CurrentState.AdditionalRes,
                CurrentState.DragonPoints);
            _category = GetCategory(missingResources, CurrentState.AdditionalRes);
        }

        /// <summary>
        /// Returns false and leaves the popup open while anything is still short. Otherwise it
        /// closes the popup first and then invokes the OK callback if one was given.
        /// </summary>
        private bool TryClosePopup(Resources missingResources)
        {
            if (CheckMissingResources(missingResources, CurrentState.DragonResourcesPrice, CurrentState.AdditionalRes,
                CurrentState.DragonPoints)) return false;

            ClosePopup();
            if (CurrentState.OnOkCallback != null) CurrentState.OnOkCallback.Invoke();

            return true;
        }

        /// <summary>
        /// True when anything is still short; &amp;&amp; binds tighter than ||, so each null check
        /// guards only its own amount. Dragon points come from the readonly state, so any positive
        /// points count as missing on every call, and such a popup never closes itself here.
        /// </summary>
        private static bool CheckMissingResources(Resources missingResources, DragonResources dragonResources,
            AdditionalResources additionalResources, double dragonPoints)
        {
            return (additionalResources != null && additionalResources.CheckAdditionalResources()) ||
                   MathHelper.IsGreaterThanZero(dragonPoints) ||
                   dragonResources != null &&
                   MathHelper.IsGreaterThanZero(dragonResources.GetAny()) ||
                   missingResources != null &&
                   MathHelper.IsGreaterThanZero(missingResources.GetAny());
        }

        /// <summary>
        /// Recomputes the missing amounts from fresh user data before branching, since they may
        /// have changed after the popup opened. BlackCrystals, Unknown, and DragonResources with
        /// zero points open nothing, and every path ends in OnClose.
        /// </summary>
        private void HandleMissingResourcesClick()
        {
            Resources missingResources;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                missingResources = MiniBankHelper.GetMissingResources(user, CurrentState.Price);
            }

            SetKindAndCategory(missingResources);
            switch (_kindId)
            {
                case KindIds.Resources:
                case KindIds.ConstructionBlocks:
                case KindIds.Biochips:
                    bool hasItems;
                    using (var user = AppModel.ReadUser())
                    {
                        hasItems = GetIfHasItems(user, _kindId);
                    }

                    if (hasItems)
                    {
                        AppViewModel.Forms.Open(FormType.MyItemsForm, new MyItemsBaseContext.State(_category));
                    }
                    else if (_kindId == KindIds.Biochips)
                    {
                        // Without that building, nothing is opened.
                        if (FormsHelper.ValidateBuildingExistance(149))
                        {
                            AppViewModel.Forms.Open(FormType.BioreactorForm, null);
                        }
                    }
                    else
                    {
                        AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(_category));
                    }

                    break;
                case KindIds.GoldMoney:
                    AppViewModel.Forms.Open(FormType.BankForm);
                    break;
                // Unlike FillText, UpgradeItems has its own case here and goes straight to the
                // upgrade-items category of the black market.
                case KindIds.UpgradeItems:
                    AppViewModel.Forms.Open(FormType.BlackMarketForm,
                        new BlackMarketBaseContext.State(Categories.UpgradeItems));
                    break;
                case KindIds.DragonResources:
                    if (!MathHelper.IsZero(CurrentState.DragonPoints))
                        AppViewModel.Forms.Open(FormType.DragonInfoForm,
                            new DragonInfoContext.State(DragonInfoContext.Tab.Battle));
                    break;
            }

            OnClose();
        }

        /// <summary>
        /// Uses the _category stored by SetKindAndCategory for the Resources and Biochips kinds.
        /// Construction blocks count as owned when the static construction-points item exists and
        /// the user holds it. Every other kind gives false.
        /// </summary>
        private bool GetIfHasItems(UserReadGuard user, KindIds kindIds)
        {
            switch (kindIds)
            {
                case KindIds.ConstructionBlocks:
                    var constrItem =
                        StaticData.Current.BlackMarketData.GetType(BlackMarketItemId.ConstructionPoints);
                    return constrItem != null && user.BlackMarket.HasItems(constrItem);
                case KindIds.Resources:
                case KindIds.Biochips:
                    return _category >= 0 && GetIfHasResources(user, _category);
            }

            return false;
        }

        /// <summary>
        /// The first positive amount in this fixed order decides: base resources, then additional
        /// resources, then dragon points or resources. E.g. missing money 0, gold money 10 and
        /// biochips 3 gives GoldMoney, because gold money is checked before biochips. Money,
        /// uranium, titanite and construction items all map to the single Resources kind.
        /// </summary>
        private static KindIds GetKindId(Resources missingResources, DragonResources dragonResources,
            AdditionalResources additionalResources, double dragonPoints)
        {
            if (missingResources != null)
            {
                if (MathHelper.IsGreaterThanZero(missingResources.Money))
                    return KindIds.Resources;
                if (MathHelper.IsGreaterThanZero(missingResources.Uranium))
                    return KindIds.Resources;
                if (MathHelper.IsGreaterThanZero(missingResources.Titanite))
                    return KindIds.Resources;
                if (MathHelper.IsGreaterThanZero(missingResources.ConstructionItems))
                    return KindIds.Resources;
                if (MathHelper.IsGreaterThanZero(missingResources.GoldMoney))
                    return KindIds.GoldMoney;
                if (MathHelper.IsGreaterThanZero(missingResources.BlackCrystals))
                    return KindIds.BlackCrystals;
                if (MathHelper.IsGreaterThanZero(missingResources.Biochips))
                    return KindIds.Biochips;
            }

            if (additionalResources != null)
            {
                if (additionalResources.ConstructionBlocks > 0)
                    return KindIds.ConstructionBlocks;
                if (additionalResources.UpgradeBuilding > 0)
                    return KindIds.UpgradeItems;
                if (additionalResources.UpgradeTechnology1 > 0)
                    return KindIds.UpgradeItems;
                if (additionalResources.UpgradeTechnology2 > 0)
                    return KindIds.UpgradeItems;
            }

            if (MathHelper.IsGreaterThanZero(dragonPoints) ||
                dragonResources != null && MathHelper.IsGreaterThanZero(dragonResources.GetAny()))
                return KindIds.DragonResources;

            return KindIds.Unknown;
        }

        /// <summary>
        /// The order differs from GetKindId: biochips come before construction items here. When
        /// both are missing, the kind is Resources while the category is ResourceItems. Anything
        /// unmatched, gold money included, falls back to UpgradeItems, so the result is never -1.
        /// </summary>
        private static Categories GetCategory(Resources missingResources, AdditionalResources additionalResources)
        {
            if (missingResources != null)
            {
                if (MathHelper.IsGreaterThanZero(missingResources.Money))
                    return Categories.MoneyKits;
                if (MathHelper.IsGreaterThanZero(missingResources.Uranium))
                    return Categories.UraniumKits;
                if (MathHelper.IsGreaterThanZero(missingResources.Titanite))
                    return Categories.TitaniteKits;
                if (MathHelper.IsGreaterThanZero(missingResources.Biochips))
                    return Categories.ResourceItems;
                if (MathHelper.IsGreaterThanZero(missingResources.ConstructionItems))
                    return Categories.ConstructionItems;
            }

            if (additionalResources != null)
            {
                if (additionalResources.ConstructionBlocks > 0)
                    return Categories.ConstructionBlocks;
            }

            return Categories.UpgradeItems;
        }

        /// <summary>
        /// Maps the category to the resource type its packs give, then looks for any bought
        /// black-market item whose resource data has that type. Bought entries whose static type is
        /// unknown or has no resource data are skipped. Unmapped categories and an empty purchase
        /// list give false.
        /// </summary>
        private static bool GetIfHasResources(UserReadGuard user, Categories category)
        {
            Core.Model.Gameplay.Common.ResourceTypeId resTypeToFind;

            switch (category)
            {
                case Categories.MoneyKits:
                    resTypeToFind = Core.Model.Gameplay.Common.ResourceTypeId.Money;
                    break;
                case Categories.UraniumKits:
                    resTypeToFind = Core.Model.Gameplay.Common.ResourceTypeId.Uranium;
                    break;
                case Categories.TitaniteKits:
                    resTypeToFind = Core.Model.Gameplay.Common.ResourceTypeId.Titanite;
                    break;
                case Categories.ConstructionItems:
                    resTypeToFind = Core.Model.Gameplay.Common.ResourceTypeId.ConstructionItems;
                    break;
                case Categories.ResourceItems:
                    resTypeToFind = Core.Model.Gameplay.Common.ResourceTypeId.Biochips;
                    break;
                default:
                    return false;
            }

            foreach (var pair in user.BlackMarket.BoughtItems)
            {
                var item = StaticData.Current.BlackMarketData.GetType(pair.Key);
                if (item == null || item.ResourcesData == null) continue;
                if (resTypeToFind == item.ResourcesData.Resources.ToResourcesType())
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Navigation happens first, then every open popup is closed, not just this one.
        /// </summary>
        public override void OnOkClick()
        {
            HandleMissingResourcesClick();
            AppViewModel.Popups.CloseAllPopups();
        }

        /// <summary>
        /// Unknown is the first member, so it is the value of _kindId until SetKindAndCategory
        /// runs.
        /// </summary>
        private enum KindIds
        {
            Unknown,
            Resources,
            ConstructionBlocks,
            GoldMoney,
            UpgradeItems,
            BlackCrystals,
            Biochips,
            DragonResources
        }
    }
}
