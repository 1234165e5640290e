/*
 * Battle screen view bound to a BattleContext; all behaviour comes from BaseView.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.Views.Nords.Controls.Battleground
{
	public class BattleView : BaseView<BattleContext>
	{
	}
}
