/*
 * Shows one additional-robbery item in the black market and runs its buy, use and buy-and-use
 * actions. Refresh fills the name, stock count and button label from the item set by the base
 * class's Set. Buying goes through the base class's confirmation popup before a buy command is
 * sent. Use sends an activation command only after a helper validates the user's state, and
 * buy-and-use chains that activation onto a successful purchase.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Logging;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Shop.BlackMarket;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket
{
	public class BlackMarketAdditionalRobberyItemContext : BlackMarketItemBaseContext
	{
		public readonly StringProperty BuyButtonText = new StringProperty();

		public BlackMarketAdditionalRobberyItemContext()
		{
        }

        /// <summary>
        /// The buy button gets the "buy and use" text key only when the item carries VIP activator
        /// data. The storage use button shows only while at least one copy is held.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            SetAmount(Count);
            Name.Set(BaseItem.Name);
            BuyButtonText.SetLocalizedValue(
                BaseItem.VipActivatorData != null ? "forms-blackMarket-items-buttonBuyAndUse" : "forms-blackMarket-items-buttonBuy");
            StorageUseButtonVisibility.Set(Count > 0);
            if (BaseItem.ConstructionWorkersData != null)
            {
                StorageUseButtonVisibility.Set(Count > 0);
            }
        }

        protected override void BuyItem()
        {
            OpenBuyingConfirmationPopup(ExcecuteBuyCommand);
        }

        /// <summary>
        /// One copy is bought. Marking dirty in IfStarting refreshes the view as soon as the
        /// command starts, without waiting for its result.
        /// </summary>
        private void ExcecuteBuyCommand()
        {
            var cmdParams = new BuyBlackMarketItemCmd(BaseItem.Id, false, 1);
            var cmd = cmdParams.IfStarting(startedCmd => { MarkAsDirty(); });
            cmd.Execute();
        }

        protected override void UseItem()
        {
            ActivateItem();
        }

        /// <summary>
        /// The read guard is disposed before the command runs, so the validation sees the user
        /// state at call time. If validation fails, nothing is sent. The view refreshes only when
        /// activation succeeds.
        /// </summary>
        protected void ActivateItem()
        {
            using (var user = AppModel.ReadUser())
            {
                if (!BlackMarketItemHelper.ValidateAdditionalRobberyItemUsage(user))
                {
                    return;
                }
            }

            var activateCmdParam = new ActivateBlackMarketItemCmd(ItemId, 1);
            var activateCmd = activateCmdParam.IfOk(cmd => { MarkAsDirty(); });
            activateCmd.Execute();
        }

        protected override void BuyAndUseItem()
        {
            OpenBuyingConfirmationPopup(ExcecuteBuyAndUseCommand);
        }

        /// <summary>
        /// Activation is attached with IfOk, so it runs only after the purchase succeeds. It goes
        /// through ActivateItem, so the usage validation runs again against the updated user.
        /// </summary>
        private void ExcecuteBuyAndUseCommand()
        {
            var cmdParams = new BuyBlackMarketItemCmd(BaseItem.Id, false, 1);
            var cmd = cmdParams.IfStarting(startedCmd => { MarkAsDirty(); });
            cmd.IfOk(ActivateItem);
            cmd.Execute();
        }
    }
}
