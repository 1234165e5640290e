using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls.ActionPanel;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using JetBrains.Annotations;

namespace Assets.Mobile.ViewModel.Military.Controls.ActionPanel
{
	/// <summary>
	/// Extends ActionPanelContext with a separate army section.
	/// </summary>
	public class MilitaryActionPanelContext : ActionPanelContext
	{
		/// <summary>
		/// readonly: Army can be set only in a field initializer or a constructor of this class.
		/// </summary>
		public readonly MilitaryActionPanelArmyContext Army;
	}
}
