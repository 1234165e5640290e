/*
 * Drives the boost button on a quest panel: whether it is shown, its price, whether it is free or
 * forced, and what a click does. Subclasses supply construction info, price, boost type, commands
 * and boost form state through virtual hooks. In the base class these return null or do nothing,
 * so the base alone never updates the button. Subscribe listens for quest state changes and, until
 * the quest is completed, enables a periodic normalized refresh. That refresh recomputes the
 * button and switches itself off once the button is hidden. OnBoostClick reads price and flags
 * again at click time, then runs a free command, opens the boost form, or makes a checked direct
 * purchase.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Helpers;


namespace Assets.Mobile.ViewModel.Base.Forms.Quests
{
    public class QuestBoostBaseContext : RefreshableContext
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(QuestBoostBaseContext));

        //-------------//
        //  Подписки
        //-------------//
        private UserRef<QuestState> _questStateRef;

        //----------//
        //  Данные
        //----------//
        private readonly int _requiredObjectsAmount;

        /// <summary>
        /// Set to false when the button conditions fail; otherwise left as before if the subclass
        /// has no construction info.
        /// </summary>
        public readonly BoolProperty Visibility = new BoolProperty();
        /// <summary>
        /// Filled with the gold amount of the price only.
        /// </summary>
        public readonly StringProperty Price = new StringProperty();
        public readonly BoolProperty IsEnoughRes = new BoolProperty();
        public readonly BoolProperty FreeBoost = new BoolProperty();
        /// <summary>
        /// True when a paid click buys directly instead of opening the boost form.
        /// </summary>
        public readonly BoolProperty ForceBoost = new BoolProperty();
        public readonly StringProperty ButtonText = new StringProperty();

        
        protected QuestBoostBaseContext(UserRef<QuestState> questStateRef, int requiredObjectsAmount)
        {
            _questStateRef = questStateRef;
            _requiredObjectsAmount = requiredObjectsAmount;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // All subscriptions are skipped when the app is inactive or there is no quest
            // reference.
            if (!AppModel.IsActive || _questStateRef.IsNull)
                return;
            var questState = _questStateRef.Get(user);
            Subscriber.Enable(user.Quests.QuestStateChanged, questState);
            // A completed quest never shows the button, so the periodic refresh is enabled only
            // for quests not yet completed.
            if (questState.StateId != QuestStateId.Completed)
                Subscriber.EnableOnNormalized();
        }

        protected override void Refresh(UserReadGuard user)
        {
            if(_questStateRef.IsNull)
                return;
            UpdateBoostInfo(user, _questStateRef.Get(user), _requiredObjectsAmount);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            if (_questStateRef.IsNull)
                return;
            
            UpdateBoostInfo(user, _questStateRef.Get(user), _requiredObjectsAmount);
            // Once the button is hidden, the periodic refresh stops; the quest state change
            // subscription stays enabled.
            if (!Visibility.Value)
                Subscriber.DisableOnNormalized();
        }
        
        protected virtual ConstructionObjInfo GetConstructionInfo(UserReadGuard user)
        {
            return null;
        }

        protected virtual Resources GetBoostPrice(UserReadGuard user)
        {
            return null;
        }

        protected virtual BoostTypeId? GetBoostTypeId()
        {
            return null;
        }

        protected virtual void CallFreeBoostCmd(BoostTypeId boostTypeId)
        {
            return;
        }

        protected virtual BuyBoostCmd GetBuyBoostCmd(Resources boostPrice, BoostTypeId boostTypeId)
        {
            return null;
        }

        protected virtual BoostContext.State GetBoostContextState()
        {
            return null;
        }

        public void UpdateBoostInfo(UserReadGuard user, QuestState questState, int requiredObjectsAmount)
        {
            var constructionObjInfo = GetConstructionInfo(user);
            if (constructionObjInfo == null)
                return;

            // Example: an in-progress construction with 90 seconds left, a required amount of 1
            // and a quest not completed shows the button. The same case with a required amount of
            // 2, or with 0 seconds left, hides it.
            var showBoostButton = GetBoostButtonVisibility(questState.StateId, constructionObjInfo, requiredObjectsAmount);
            Visibility.Set(showBoostButton);
            if(!showBoostButton)
                return;

            var boostPrice = GetBoostPrice(user);
            // With no price, visibility is already set but the price, flags and text keep their
            // old values.
            if(boostPrice == null)
                return;
            var isBoostFree = CheckIsBoostFree(boostPrice);
            var isForceBoost = CheckIsForceBoost(user, isBoostFree);
            FreeBoost.Set(isBoostFree);
            ForceBoost.Set(isForceBoost);

            ButtonText.SetLocalizedValue(!isBoostFree ? "forms-techInfo-boost" : "forms-techInfo-freeBoost");
            Price.Set(boostPrice.GoldMoney);
            // Affordability compares gold only; other fields of the price are not checked.
            IsEnoughRes.Set(user.Resources.Raw.GoldMoney >= boostPrice.GoldMoney);
            Visibility.Set(GetBoostButtonVisibility(questState.StateId, constructionObjInfo, requiredObjectsAmount));
        }

        private static bool GetBoostButtonVisibility(QuestStateId questStateId, ConstructionObjInfo constructionObjInfo, int requiredObjectsAmount)
        {
            var isInProgress = constructionObjInfo != null && constructionObjInfo.IsInProgress;
            var haveLeftTime = constructionObjInfo != null && constructionObjInfo.LeftTime != null && constructionObjInfo.LeftTime.Value.TotalSeconds > 0;
            // A required amount of 0 or 1 counts as the last building; 2 or more hides the button.
            var isLastBuilding = requiredObjectsAmount <= 1;
            return questStateId != QuestStateId.Completed && isInProgress && haveLeftTime && isLastBuilding;
        }

        private static bool CheckIsBoostFree(Resources price)
        {
            // Gold within 0.01 of zero counts as free: 0.005 is free, 0.01 is not. A null price is
            // never free.
            return price != null && System.Math.Abs(price.GoldMoney) < 0.01;
        }

        private static bool CheckIsForceBoost(UserReadGuard user, bool isFreeBoost)
        {
            // Free boosts are never forced. A paid boost is forced only when the user has no time
            // boost items.
            return !isFreeBoost && !BoostsHelper.HasTimeBoostItems(user);
        }

        private void CallPaidBoost(Resources boostPrice, bool isForceBoost, BoostTypeId boostTypeId)
        {
            if (!isForceBoost)
            {
                // When not forced, the boost form opens with the subclass state (null in the base
                // class) and nothing is bought here.
                AppViewModel.Forms.Open(FormType.BoostForm, GetBoostContextState());
                return;
            }

            var cmd = GetBuyBoostCmd(boostPrice, boostTypeId);
            if (cmd == null)
                return;
            // The command runs only through the OK callback of the mini bank purchase check.
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
            {
                Price = boostPrice, 
                OnOkCallback = cmd.Execute
            });
        }

        public void OnBoostClick()
        {
            if(!AppModel.IsActive)
                return;

            var boostTypeIdNullable = GetBoostTypeId();
            // A null type id means the subclass offers no boost, so the click is logged and
            // ignored.
            if (boostTypeIdNullable == null)
            {
                Log.Debug("Uncommon BoostTypeId in QuestBoostBaseContext");
                return;
            }

            Resources boostPrice;
            bool isBoostFree;
            bool isForceBoost;
            // Price and flags are read in a short user read scope; the commands run after that
            // scope is disposed.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                boostPrice = GetBoostPrice(user);
                isBoostFree = CheckIsBoostFree(boostPrice);
                isForceBoost = CheckIsForceBoost(user, isBoostFree);
            }

            // A free price always takes the command path; only paid boosts look at the forced
            // flag.
            if (isBoostFree)
                CallFreeBoostCmd(boostTypeIdNullable.Value);
            else
                CallPaidBoost(boostPrice, isForceBoost, boostTypeIdNullable.Value);
        }
    }
}
