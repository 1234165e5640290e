/*
 * Builds the view model for a purchasable pack offer. It turns the pack's primary and secondary
 * prizes into trophy lists, sums their gold and troop power, counts down to an optional deadline
 * and starts the store purchase. A derived class calls BaseSet with a Params object, picks the
 * product through TrySetProductInfo, then passes the prizes to SetItemsInfo. Refresh reads
 * CurrentProduct for the blue-light points, so the product should be chosen before a refresh runs
 * while a blue light is active. RefreshOnNormalized drives the countdown, and OnGetPack buys
 * CurrentProduct.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Payments;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;

using System.Linq;
using Assets.Core.Model.Gameplay.Bluelight.Data;
using Assets.Core.ViewModel.Common.Misc;
using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;

namespace Assets.Mobile.ViewModel.Base.Forms.Bank
{
    /// <summary>
    /// Derived classes supply SetSpecificItemsLogic, which handles the compact layout, and
    /// OnShowMore. They may also set DeadLine and override SetPurchaseValidatedCallback.
    /// </summary>
    public abstract class PackContextBase : RefreshableContext
    {
        /// <summary>
        /// In the compact layout, primary trophies past this count move to the front of the
        /// secondary list. For example, five primary trophies keep two and pass three on.
        /// </summary>
        protected const int MaxPrimaryCount = 2;
        /// <summary>
        /// Filled only by derived classes. ShowContent counts it together with Items.
        /// </summary>
        public readonly ContextList<PromotionItemContext> SpecialItems = new ContextList<PromotionItemContext>();
        public readonly ContextList<TrophyAggressivePackContext> Items = new ContextList<TrophyAggressivePackContext>();
        public readonly BoolProperty IsDiscount = new BoolProperty();
        public readonly BoolProperty IsDetailedView = new BoolProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty BannerName = new StringProperty();
        public readonly StringProperty Time = new StringProperty();
        public readonly IntProperty ColorIndex = new IntProperty();
        public readonly BoolProperty ShowContent = new BoolProperty();
        public readonly StringProperty Price = new StringProperty();
        public readonly StringProperty OldPrice = new StringProperty();
        public readonly StringProperty ExtraPercents = new StringProperty();
        public readonly StringProperty SipphireAmountBase = new StringProperty();
        public readonly StringProperty SipphireAmountBonus = new StringProperty();
        public readonly StringProperty SipphireAmount = new StringProperty();

        public readonly StringProperty TotalItemsWorth = new StringProperty();
        public readonly StringProperty TotalSapphires = new StringProperty();
        public readonly BoolProperty ShowTotalSapphiresValues = new BoolProperty();
        public readonly BoolProperty ShowTotalTroopsValues = new BoolProperty();
        public readonly BoolProperty ShowAttack = new BoolProperty();
        public readonly BoolProperty ShowDefense = new BoolProperty();
        public readonly StringProperty TotalAttack = new StringProperty();
        public readonly StringProperty TotalDefence = new StringProperty();
        public readonly BoolProperty BlueLightActive = new BoolProperty();
        public readonly StringProperty BlueLightPoints = new StringProperty();

        /// <summary>
        /// Runs when the countdown reaches a negative time left.
        /// </summary>
        private Action _expirationCallback = null;
        /// <summary>
        /// Null means no countdown, and Time is left as it is.
        /// </summary>
        protected DateTime? DeadLine;
        /// <summary>
        /// Null after a failed TrySetProductInfo, and then OnGetPack does nothing.
        /// </summary>
        protected IapProduct CurrentProduct;
        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Copies the display options from Params. Only a true RefreshContext marks the context
        /// dirty and resubscribes, so a false value leaves the shown data as it was until another
        /// refresh.
        /// </summary>
        protected void BaseSet(Params data)
        {
            ColorIndex.Set(data.ColorIndex);
            ShowTotalSapphiresValues.Set(AppModel.Settings.Features.AggressivePacks.ShowInTotal);

            IsDetailedView.Set(data.IsDetailedView);

            _expirationCallback = data.ExpirationCallback;
            if (data.RefreshContext)
            {
                MarkAsDirtyAndResubscribe();
            }
        }
        /// <summary>
        /// Enables normalized updates so that RefreshOnNormalized can keep the countdown moving.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.EnableOnNormalized(user);
        }
        protected override void Refresh(UserReadGuard user)
        {
            SetBlueLightInfo(user);
        }
        /// <summary>
        /// Time left is the deadline minus the normalized user time. For example, a deadline of
        /// 10:00:00 and a time of 09:58:30 give 90 seconds, which is formatted. Exactly zero still
        /// formats. A negative value ends the countdown instead.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            if (DeadLine.HasValue)
            {
                var timeLeft = DeadLine.Value - user.Normalization.Time;
                if (timeLeft.TotalSeconds >= 0)
                {
                    Time.Set(FormatHelper.GetDateTimeString(timeLeft,
                        DateFormatModes.Full, false, false, false, false));
                }
                else
                {
                    // Normalized updates stop before the optional expiry callback runs, and Time
                    // keeps its last formatted value.
                    Subscriber.DisableOnNormalized();
                    if (_expirationCallback != null)
                    {
                        _expirationCallback.Invoke();
                    }
                }
            }
        }
        /// <summary>
        /// Sorts the list in place. A null list is ignored, so callers can pass lists that were
        /// never built.
        /// </summary>
        protected void SortItems(List<Parameters> items)
        {
            if (items != null)
            {
                items.Sort(new OfferPacksHelper.TrophyOrderComparer());
            }
        }

        /// <summary>
        /// Only marks the context dirty. It does not resubscribe, unlike BaseSet.
        /// </summary>
        public void SetIsDitailedView(bool value)
        {
            IsDetailedView.Set(value);
            MarkAsDirty();
        }

        /// <summary>
        /// Overwrites CurrentProduct even when nothing matches. A missing product list counts as no
        /// match.
        /// </summary>
        protected bool TrySetProductInfo(Func<IapProduct, bool> predicate)
        {
            CurrentProduct = AppModel.Payments.Products == null
                ? null
                : AppModel.Payments.Products.FirstOrDefault(predicate);
            return CurrentProduct != null;
        }

        /// <summary>
        /// The gold total is reset and rebuilt only when at least one prize exists. With no prizes,
        /// the caller's goldMoneyInPack keeps its value. Only positive gold counts, so primary 100
        /// and secondary 50 give 150.
        /// </summary>
        protected void SetItemsInfo(UserReadGuard user, UserPrize secondaryPrize, ref double goldMoneyInPack, UserPrize primaryPrize = null)
        {
            if (secondaryPrize != null || primaryPrize != null)
            {
                List<Parameters> primaryTrophies = null;
                List<Parameters> secondaryTrophies = null;
                goldMoneyInPack = 0;
                Troops totalTroops = null;

                if (primaryPrize != null)
                {
                    if (primaryPrize.Resources != null
                         && primaryPrize.Resources.GoldMoney > 0)
                    {
                        goldMoneyInPack = primaryPrize.Resources.GoldMoney;
                    }

                    if (primaryPrize.Troops != null)
                    {
                        totalTroops = new Troops(primaryPrize.Troops); // optimisation. not change original instance
                    }

                    // Bonus crystals are left out of the trophy contexts for both prizes.
                    primaryTrophies = TrophiesHelper.GetTrophyItemContexts(user, primaryPrize,
                        new TrophiesHelper.MakerParams { ExcludeBonusCrystals = true }).ToList();
                }
                if (secondaryPrize != null)
                {
                    if (secondaryPrize.Resources != null
                        && secondaryPrize.Resources.GoldMoney > 0)
                    {
                        goldMoneyInPack += secondaryPrize.Resources.GoldMoney;
                    }
                    if (secondaryPrize.Troops != null)
                    {
                        if (totalTroops == null)
                        {
                            totalTroops = new Troops(secondaryPrize.Troops); // optimisation. not change original instance
                        }
                        else
                        {
                            // Adds the secondary troops to the copy made from the primary prize,
                            // so the total covers both prizes.
                            totalTroops.AddTroops(secondaryPrize.Troops);
                        }
                    }
                    secondaryTrophies = TrophiesHelper.GetTrophyItemContexts(user, secondaryPrize,
                        new TrophiesHelper.MakerParams { ExcludeBonusCrystals = true }).ToList();
                }

                // A null total, meaning neither prize has troops, hides the troop totals.
                SetTroopsValues(user, totalTroops);

                // In the detailed view, every trophy goes to Items and SetSpecificItemsLogic is
                // not called. When both lists exist, the secondary trophies are appended into the
                // primary list object itself.
                if (IsDetailedView)
                {
                    List<Parameters> trophies = null;
                    if (primaryTrophies != null)
                    {
                        trophies = primaryTrophies;
                    }
                    if (secondaryTrophies != null)
                    {
                        if (trophies == null)
                        {
                            trophies = secondaryTrophies;
                        }
                        else
                        {
                            trophies.AddRange(secondaryTrophies);
                        }
                    }

                    OfferPacksHelper.RemoveTemporaryWorkers(user, trophies);
                    SortItems(trophies);

                    Items.Set(user, trophies);
                }
                else
                {
                    // Primary trophies are filtered and sorted before the cut, so the first
                    // MaxPrimaryCount by sort order stay primary. For example, with four left, the
                    // last two move to secondary.
                    if (primaryTrophies != null)
                    {
                        OfferPacksHelper.RemoveTemporaryWorkers(user, primaryTrophies);
                        SortItems(primaryTrophies);

                        var primaryCount = primaryTrophies.Count;

                        if (primaryCount > MaxPrimaryCount)
                        {
                            // Skip is lazy. It must be enumerated by InsertRange or ToList before
                            // RemoveRange shortens primaryTrophies, or the moved items would be
                            // lost.
                            var items = primaryTrophies.Skip(MaxPrimaryCount);
                            if (secondaryTrophies != null)
                            {
                                secondaryTrophies.InsertRange(0, items);
                            }
                            else
                            {
                                secondaryTrophies = items.ToList();
                            }
                            primaryTrophies.RemoveRange(MaxPrimaryCount, primaryCount - MaxPrimaryCount);
                        }
                    }
                    OfferPacksHelper.RemoveTemporaryWorkers(user, secondaryTrophies);
                    // Re-sorting here places the moved primary items by trophy order rather than
                    // at the front.
                    SortItems(secondaryTrophies);
                    // The derived class gets the secondary list and a primary list of at most
                    // MaxPrimaryCount items.
                    SetSpecificItemsLogic(user, secondaryTrophies, primaryTrophies);
                    Items.Set(user, secondaryTrophies);
                }
            }
            else
            {
                // With no prizes, the troop totals and gold are not touched. The derived class
                // receives a null secondary list.
                Items.Clear();
                SetSpecificItemsLogic(user, null);
            }

            // Content shows when either the special items or the regular items are non-empty.
            ShowContent.Set(SpecialItems.Count > 0 || Items.Count > 0);

        }

        /// <summary>
        /// The blue-light points come from the current product's amount, so CurrentProduct must be
        /// set whenever a blue light is active.
        /// </summary>
        private void SetBlueLightInfo(UserReadGuard user)
        {
            var activeBluelightState = user.Bluelight.GetActive();
            BlueLightActive.Set(activeBluelightState != null);
            if (activeBluelightState != null)
            {
                BlueLightPoints.Set(Localizer.Instance.Localize("controls-bluelight-coins", user.Bluelight.GetPointByPrice(CurrentProduct.Amount)));
            }
        }

        protected abstract void SetSpecificItemsLogic(UserReadGuard user, List<Parameters> secondaryTrophies,
                                                    List<Parameters> primaryTrophies = null);

        public abstract void OnShowMore();

        private void SetTroopsValues(UserReadGuard user, Troops troops)
        {
            // Totals show only when troops exist and the aggressive-pack feature setting allows
            // it.
            var showTroopsValues = troops != null && AppModel.Settings.Features.AggressivePacks.ShowInTotal;
            ShowTotalTroopsValues.Set(showTroopsValues);
            if (troops == null)
            {
                // Returning early leaves ShowAttack and ShowDefense at their previous values.
                return;
            }
            // When totals are hidden, both stay 0, so ShowAttack and ShowDefense become false.
            double resultAttack = 0, resultDefense = 0;
            if (showTroopsValues)
            {
                CalculateTroopsPower(user, troops.CountByType, out resultAttack, out resultDefense);
                TotalAttack.Set(resultAttack);
                TotalDefence.Set(resultDefense);
            }
            // Comparing against Epsilon means a zero total hides its row.
            ShowAttack.Set(resultAttack > double.Epsilon);
            ShowDefense.Set(resultDefense > double.Epsilon);
        }
        /// <summary>
        /// Multiplies each troop type's attack and average defender power by its count, then rounds
        /// only the sums. For example, three units with attack 12.5 give 37.5, which Math.Round
        /// makes 38.
        /// </summary>
        private static void CalculateTroopsPower(UserReadGuard user, Dictionary<int, long> troops,
            out double attack, out double defense)
        {
            attack = 0;
            defense = 0;

            foreach (var troopId in troops.Keys)
            {
                var soType = StaticData.GetObjectType(troopId);
                attack += user.Troops.GetAttackPower(soType) * troops[troopId];
                defense += user.Troops.GetAverageDefenderPower(soType) * troops[troopId];
            }
            attack = Math.Round(attack);
            defense = Math.Round(defense);
        }

        public void OnGetPack()
        {
            if (CurrentProduct == null) return;

            // When the store refuses purchases, an error popup with Continue and Support opens
            // instead, and nothing is bought.
            if (!AppModel.Payments.CanMakePurchases())
            {
                AppViewModel.ErrorAlerts.OpenSync(PopupType.ErrorPopup, new ErrorPopupContextState
                {
                    Message = Localizer.Instance.Localize("forms-bank-purchasesNotAllowed"),
                    Caption = null,
                    ErrorData = null,
                    ErrorMessageType = ErrorType.Logic,
                    Buttons = ErrorDialogResult.Continue | ErrorDialogResult.Support,
                    OnDialogResult = (result) =>
                    {
                        // Only the Support button does anything further. Continue just closes the
                        // popup.
                        if (result == ErrorDialogResult.Support) AppViewModel.KayakoSupport.OpenSupportForm(null);
                    },
                    TimeoutMs = 0
                });
            }
            else
            {
                AppModel.Payments.PurchaseItem(CurrentProduct);
                // Called right after the purchase request so derived classes can attach their
                // handling.
                SetPurchaseValidatedCallback();
            }

        }

        /// <summary>
        /// A no-op by default.
        /// </summary>
        protected virtual void SetPurchaseValidatedCallback()
        {
        }

        /// <summary>
        /// Options that BaseSet copies into the context.
        /// </summary>
        public class Params
        {
            public bool IsDetailedView;
            public Action ExpirationCallback;
            public bool RefreshContext;
            public int ColorIndex;
        }
    }


}
