/*
 * Hosts the three alliance help request tabs (reinforcement, resources, attack) under a simple tab
 * root and keeps a per-tab request count. Set chooses which tab to show, and Refresh updates the
 * counts whenever the alliance help model changes.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Common.Errors;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.ClanRequests
{
	public class AllianceHelpRequestsContext : Core.ViewModel.Common.Contextes.RefreshableContext
	{
		public readonly RootTabsSimpleContext<AllianceHelpRequestTypeId> TabsContext;

		public readonly ReinforcementTabContext Reinforcement = new ReinforcementTabContext();
		public readonly ResourcesTabContext Resources = new ResourcesTabContext();
		public readonly AttackTabContext Attack = new AttackTabContext();

		public readonly IntProperty ReinforcementRequestsCount =
			new IntProperty();

		public readonly IntProperty ResourcesRequestsCount =
			new IntProperty();

		public readonly IntProperty AttackRequestsCount =
			new IntProperty();

		/// <summary>
		/// Starts on reinforcement and keeps the last chosen type between calls to Set.
		/// </summary>
		private AllianceHelpRequestTypeId _currentTab = AllianceHelpRequestTypeId.Reinforcement;

		public AllianceHelpRequestsContext()
		{
			TabsContext = new RootTabsSimpleContext<AllianceHelpRequestTypeId>(
				RootTabsBaseContext.TabsType.Simple,
				Reinforcement,
				Resources,
				Attack
			);
		}

		public int GetRequestsCount(UserReadGuard user)
		{
			return Reinforcement.GetRequestsCount(user) +
				Resources.GetRequestsCount(user) +
				Attack.GetRequestsCount(user);
		}

		public void Set(AllianceHelpRequestTypeId? typeToOpen)
		{
			// A null argument reopens the previously chosen type instead of resetting it.
			if (typeToOpen != null)
			{
				_currentTab = (AllianceHelpRequestTypeId)typeToOpen;
			}

			// If no tab accepts the type, this throws; the chosen type has already been stored at
			// that point, so later calls with null throw again.
			var final = TabsContext.TrySetData(_currentTab);
			if (!final)
			{
				throw new ClientLogicException("Hasn't such AllianceHelpRequestTypeId: " + _currentTab);
			}
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Alliance.Help.OnChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			// Each count covers only alliance requests of that tab's types; the lists inside the
			// tabs refresh on their own.
			ReinforcementRequestsCount.Set(Reinforcement.GetRequestsCount(user));
			ResourcesRequestsCount.Set(Resources.GetRequestsCount(user));
			AttackRequestsCount.Set(Attack.GetRequestsCount(user));
		}
	}
}
