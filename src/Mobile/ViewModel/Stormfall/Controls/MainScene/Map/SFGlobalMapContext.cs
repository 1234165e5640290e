/*
 * Stormfall global map context with no behaviour of its own.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;

namespace Assets.Mobile.ViewModel.Stormfall.Controls.MainScene.Map
{
	public class SFGlobalMapContext : BaseGlobalMapContext
	{
		public SFGlobalMapContext()
		{
		}
	}
}
