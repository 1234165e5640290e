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
		/// The army section, made with the panel and enabled with it as its child.
		/// </summary>
		public readonly MilitaryActionPanelArmyContext Army = new MilitaryActionPanelArmyContext();

		/// <summary>
		/// The Military build, hero, research and training tabs; tracking stays the base's.
		/// </summary>
		public MilitaryActionPanelContext()
			: base(new MilitaryActionPanelBuildContext(), new MilitaryActionPanelHeroContext(), new MilitaryActionPanelResearchContext(), new MilitaryActionPanelTrainingContext())
		{
		}
	}
}
