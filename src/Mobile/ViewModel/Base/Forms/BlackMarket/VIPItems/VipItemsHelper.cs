/*
 * Routes the player toward VIP activators. A user who already owns one goes to the My Items form,
 * and everyone else goes to the black market, both opened on the chosen category. When VIP is
 * already active, a message box shows first, and its OK leads to owned activators only if one
 * exists.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.VIPItems
{
	static class VipItemsHelper
	{	
		public static void OpenBlackMarket(bool vipExist, Categories cat)
		{
			if (vipExist)
			{
				AppViewModel.Forms.Open(FormType.MyItemsForm, new MyItemsBaseContext.State(cat));
			}
			else
			{
				AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(cat));
			}
		}

		public static void ActivateStatusHandler(bool vipStatusActive)
		{
			bool vipActivatorBonusExist;
			// The guard is disposed before any dialog or form opens, and only the ownership flag
			// is kept.
			using (var user = AppModel.ReadUser())
			{
				vipActivatorBonusExist = user.BlackMarket.HasVipActivatorItem();
			}

			if (vipStatusActive)
			{
				// The extra button label is blank when no activator is owned, so the dialog then
				// offers only the plain OK.
				var btnText = !vipActivatorBonusExist ? string.Empty : Localizer.Instance.Localize("forms-vipStatus-statusActiveExplanationAlertText-MyItemsButtonLabel");
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-vipStatus-statusActiveExplanationAlertText"), DialogResult.Ok, callback: delegate (DialogResult result)
				{
					if (result == DialogResult.Ok)
					{
						if (vipActivatorBonusExist)
							AppViewModel.Forms.Open(FormType.MyItemsForm, new MyItemsBaseContext.State(Categories.VipActivators));
					}
				}, firstButtonText: btnText);
			}
			else
			{
				OpenBlackMarket(vipActivatorBonusExist, Categories.VipActivators);
			}
		}
	}
}
