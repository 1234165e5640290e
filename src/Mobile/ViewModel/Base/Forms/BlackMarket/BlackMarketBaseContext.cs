/*
 * Black market form that builds one tab per FormTab value from abstract factory methods. Each tab
 * reports its help text back to the form. The form remembers the chosen category in its State so
 * that Refresh reopens it. Subclasses decide which tabs exist, and any factory may return null to
 * drop a tab.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket
{
	public abstract class BlackMarketBaseContext : FormContext<BlackMarketBaseContext.State>
	{
		public readonly IntProperty CategotyIndex = new IntProperty();
		public readonly RootTabsContext<Categories> RootTabs;

		/// <summary>
		/// The tabs array has one slot per FormTab value, in enum order. A slot stays null when its
		/// factory returns null; for example, a null ProtoCrystals tab leaves index 3 empty. Every
		/// tab that is created forwards its category-change text to SetHelpText.
		/// </summary>
		protected BlackMarketBaseContext()
		{
			CheckEmptyState();

			var formTabs = (FormTab[]) Enum.GetValues(typeof (FormTab));

			var tabs = new ITabContext<Categories>[formTabs.Length];
			for (var i = 0; i < formTabs.Length; i++)
			{
				var tab = GetTabContext(formTabs[i]);
				if (tab == null)
				{
					continue;
				}
				tab.OnCategoryChange += SetHelpText;
				tabs[i] = tab;
			}

			RootTabs = new RootTabsContext<Categories>(RootTabsBaseContext.TabsType.Extended, tabs);
			RootTabs.DataChangedByUser += OnCategoryChange;
			RootTabs.OnTabChanged += OnTabIndexChange;
		}

		/// <summary>
		/// This is the default help text key, set before any tab overrides it.
		/// </summary>
		protected override void Initialize(UserReadGuard user)
		{
			HelpText.Set("controls-wizardPopup-blackMarketInfo");
		}

		public void SetHelpText(string text)
		{
			HelpText.Set(text);
		}

		protected abstract IBMTabContext CreateItemsTab();
		protected abstract IBMTabContext CreateTroopslTab();
		protected abstract IBMTabContext CreateHospitalTab();
		protected abstract IBMTabContext CreateProtoCrystalsTab();
		protected abstract IBMTabContext CreateResourcesTab();
		protected abstract IBMTabContext CreateHeroTab();

		protected virtual void OnTabIndexChange()
		{
		}

		/// <summary>
		/// Storing the category in CurrentState makes a later Refresh reopen the same category.
		/// </summary>
		protected virtual void OnCategoryChange(Categories category)
		{
			CategotyIndex.Set((int) category);
			CurrentState.CategoryToOpen = category;
		}

		/// <summary>
		/// A missing StaticData is an error only while the app model is active. The
		/// open-black-market quest is not completed when the form opens on the Hospital category.
		/// The stored category is then applied to the tabs.
		/// </summary>
		protected override void Refresh(UserReadGuard user)
		{
			CheckEmptyState();

			if (AppModel.IsActive && StaticData.Current == null)
			{
				throw new InvalidOperationException("Cannot init BlackMarket without StaticData");
			}

			if (CurrentState.CategoryToOpen != Categories.Hospital)
			{
				QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenBlackMarket);
			}
			RootTabs.TrySetData(CurrentState.CategoryToOpen);
		}

		protected IBMTabContext GetTabContext(FormTab category)
		{
			FormTab formTab = category;
			switch (formTab)
			{
				case FormTab.Hero:
					return CreateHeroTab();
				case FormTab.Items:
					return CreateItemsTab();
				case FormTab.Troops:
					return CreateTroopslTab();
				case FormTab.Hospital:
					return CreateHospitalTab();
				case FormTab.Resources:
					return CreateResourcesTab();
				case FormTab.ProtoCrystals:
					return CreateProtoCrystalsTab();
				default:
					return null;
			}
		}

		/// <summary>
		/// A State created without arguments opens on AttackingTroops.
		/// </summary>
		public class State
		{
			public Categories CategoryToOpen;

			public State()
				: this(Categories.AttackingTroops)
			{
			}

			public State(Categories categoriesToOpen)
			{
				CategoryToOpen = categoriesToOpen;
			}
		}

		/// <summary>
		/// Declaration order sets the tab order and the array index used by the constructor.
		/// </summary>
		public enum FormTab
		{
			Items,
			Troops,
			Hospital,
			ProtoCrystals,
			Resources,
			Hero
		}

		public interface IBMTabContext : IContext, ITabContext<Categories>
		{
			event Action<string> OnCategoryChange;
		}
	}
}
