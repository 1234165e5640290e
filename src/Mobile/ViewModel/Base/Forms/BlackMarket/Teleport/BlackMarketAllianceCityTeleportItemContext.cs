using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Teleport
{
	/// <summary>
	/// Shop row for an alliance city teleport. Using it opens the map to place the city anew.
	/// </summary>
	public class BlackMarketAllianceCityTeleportItemContext : BlackMarketTeleportItemContext
	{
		protected override void UseItem()
		{
			AppViewModel<MainSceneManager>.Impl.OpenMap(BaseGlobalMapContext.AllianceCityStates.Replace);
		}
	}
}
