/*
 * Builds a two-tab flags tournament view: one tab per `Tab` value, in enum order. The first tab is
 * the shared `AllAlliancesFlags` instance and the second is a new `CurrentAllianceFlagsContext`.
 * `Set` stores the quest reference and `SetDefaultParameters` records the tab to open, so both
 * should run before subscription. On subscribe, with a quest whose prototype exists, it listens to
 * quest state and alliance city changes. It then hands the quest reference to each tab that
 * implements `ITournamentTabContext` and selects the stored tab.
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament
{
    public class TournamentFlagsTabContext : RefreshableContext, ITournamentTabContext
    {
		/// <summary>
		/// Value order is the tab order: the constructor builds tabs in enum order, and `Subscribe`
		/// casts `_tabToOpen` straight to a tab index (`OtherAlliancesFlags` = 0,
		/// `CurrentAllianceFlag` = 1).
		/// </summary>
		public enum Tab
		{
			OtherAlliancesFlags,
			CurrentAllianceFlag
		}

		public readonly TabsContext Tabs;
		/// <summary>
		/// The same instance is returned by `CreateContextByTab` for tab 0, so
		/// `SetDefaultParameters` configures that tab directly.
		/// </summary>
		public readonly AllAlliancesFlagsContext AllAlliancesFlags = new AllAlliancesFlagsContext();

		private UserRef<QuestState> _questStateRef;
		/// <summary>
		/// Stays `OtherAlliancesFlags` (value 0) unless `SetDefaultParameters` is called.
		/// </summary>
		private Tab _tabToOpen;

        public TournamentFlagsTabContext()
		{
			Tab[] values = (Tab[]) System.Enum.GetValues(typeof(Tab));

			IContext[] contextes = new IContext[values.Length];
			
			for (int i = 0; i < values.Length; i++)
			{
				contextes[i] = CreateContextByTab(values[i]);
			}

			Tabs = new TabsContext(contextes);
		}

		public void Set(UserReadGuard user, UserRef<QuestState> questStateRef)
		{
			_questStateRef = questStateRef;
		}

		public void SetDefaultParameters(Tab tab, bool showAllLeague)
		{
			_tabToOpen = tab;
			AllAlliancesFlags.SetDefaultParams(showAllLeague);
		}

		protected override void Subscribe(UserReadGuard user)
		{
			// Without a quest reference, nothing is subscribed, tabs get no quest and the tab
			// index is left unchanged.
			if (_questStateRef.IsNull)
			{ return; }

			var quest = _questStateRef.Get(user);
			var questPrototype = user.Quests[quest.QuestId];

			if (questPrototype == null)
			{ return; }

			Subscriber.Enable(user.Quests.QuestStateChanged, quest);
			Subscriber.Enable(user.Alliance.City.OnChanged);

			InitTabs(user, _questStateRef);
			// The index is selected only after every tab has received the quest reference.
			Tabs.Index = (int) _tabToOpen;
		}

		protected void InitTabs(UserReadGuard user, UserRef<QuestState> questStateRef)
		{
			if (questStateRef.IsNull)
			{ return; }

			// `OfType` skips tabs that don't implement `ITournamentTabContext`.
			foreach (ITournamentTabContext context in Tabs.OfType<ITournamentTabContext>())
			{
				context.Set(user, questStateRef);
			}
		}

		protected override void Refresh(UserReadGuard user)
		{
		}

		private IContext CreateContextByTab(Tab tab)
		{
			switch (tab)
			{
				case Tab.OtherAlliancesFlags:
				{
					return AllAlliancesFlags;
				}
				case Tab.CurrentAllianceFlag:
				{
					return new CurrentAllianceFlagsContext();
				}
			}

			// Reached only for a `Tab` value outside the declared ones.
			return null;
		}

		private void OnTabIndexChange()
		{
		}
	}
}
