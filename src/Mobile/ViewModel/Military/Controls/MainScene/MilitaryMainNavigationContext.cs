/*
 * Military main navigation. The black market button logs a debug line and opens the black market
 * form already set to the infantry troops category.
 */
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Controls.MainScene;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene
{
	public class MilitaryMainNavigationContext : MainNavigationContext
	{
		/// <summary>
		/// One logger, named after this class, is shared by all instances.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public override void OnShowBlackMarketClick()
		{
			Log.Debug("OnBlackMarketClick");
			AppViewModel.Forms.Open(
				FormType.BlackMarketForm,
				new BlackMarketBaseContext.State(Categories.InfantryTroops));

		}
	}
}
