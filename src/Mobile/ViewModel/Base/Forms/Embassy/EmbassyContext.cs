/*
 * Drives the embassy form: it builds one tab per Tab value, opens the tab stored in the state and
 * switches tabs as the user joins or leaves an alliance. The constructor creates all tab contexts,
 * and the tab factories keep references to the alliances, help requests and construction requests
 * contexts so Refresh can update their counts and reset them. Subscribe records whether the user
 * started outside an alliance. Refresh compares against that flag to jump to AllianceInfo after
 * joining, or to Alliances after leaving, then applies the chosen tab and settings visibility. The
 * factories are virtual, so subclasses can swap tab contents.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.ClanRequests;
using Assets.Mobile.ViewModel.Base.Forms.AllianceSettings;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy
{
	public class EmbassyContext : FormContext<EmbassyContext.State>
	{
		public class State
		{
			public Tab TabToOpen;
			/// <summary>
			/// Defaults to Reinforcement; only the request-type constructor can change it.
			/// </summary>
			public readonly AllianceHelpRequestTypeId RequestTypeToOpen = AllianceHelpRequestTypeId.Reinforcement;

			public State()
				: this(Tab.BuildingInfo)
			{
			}
			public State(Tab tabToOpen)
			{
				TabToOpen = tabToOpen;
			}
			/// <summary>
			/// Building help requests open ConstructionRequests and keep the default request type;
			/// any other type opens Requests with that type selected.
			/// </summary>
			public State(AllianceHelpRequestTypeId requestTypeId)
			{
				if (requestTypeId == AllianceHelpRequestTypeId.Buildings)
					TabToOpen = Tab.ConstructionRequests;
				else

				{
					TabToOpen = Tab.Requests;
					RequestTypeToOpen = requestTypeId;
				}
			}
		}
		/// <summary>
		/// Tab items are created in declaration order, so each value's integer equals its tab
		/// index. For example, Requests is 4, and reordering members moves tabs.
		/// </summary>
		public enum Tab
		{
			BuildingInfo,
			AllianceInfo,
			CreateAlliance,
			Alliances,
			Requests,
			ConstructionRequests
		}

		public readonly TabsContext Tabs;
		public readonly BoolProperty ShowSettings = new BoolProperty();
		public readonly BoolProperty HasAnAlliance = new BoolProperty();
		public readonly BoolProperty AllianceHelpEnabled = new BoolProperty(true);
		public readonly IntProperty RequestsCount = new IntProperty();
		public readonly IntProperty ConstructionHelpRequestsCount = new IntProperty();


		/// <summary>
		/// Stays -1 until Refresh sees a user alliance id; the info tab and the settings form
		/// receive this value.
		/// </summary>
		protected long AllianceId = -1;
		protected bool UserCanSeeStatistics;
		protected bool UserCanDiplomacy;

		/// <summary>
		/// Captured in Subscribe; true means the user had no alliance when the form subscribed, so
		/// a later alliance means the user has just joined.
		/// </summary>
		private bool _userWasNotInAlliance;
		/// <summary>
		/// Lets the no-alliance branch of Refresh act once per leave instead of on every refresh.
		/// </summary>
		private bool _userInAllianceLastRefresh;

		private AlliancesTabContext _allianceTabContext;
		private AllianceHelpRequestsContext _requests;
		private ConstructionHelpRequestTabContext _constructionHelpRequests;
		
		protected UserRef<SceneObject> SoUserRef;

		public EmbassyContext()
		{
			// Enum.GetValues returns values in numeric order, which keeps tabItems aligned with
			// the Tab integers.
			var tabs = (Tab[])Enum.GetValues(typeof(Tab));
			var tabItems = new TabItem[tabs.Length];
			for (var i = 0; i < tabs.Length; i++)
			{
				tabItems[i] = CreateTabItem(tabs[i]);
			}
			Tabs = new TabsContext(tabItems);
			Tabs.OnTabIndexChangeByUser += OnTabIndexChange;
		}

		protected override void Initialize(UserReadGuard user)
		{
			CheckEmptyState();

			HelpText.Set("helperWizard-descriptions-embassyForm");

			// Uses the embassy building of the user's sector; without one the form cannot start
			// and an exception is thrown.
			var so = user.Sector.GetBuildingByType(SceneObjectTypeId.Embassy, 0);
			if (so == null)
				throw new Exception("SceneObject not found");
			SoUserRef = new UserRef<SceneObject>(user, so);
			TitleText.Set(so.Type.Name);
			
			// _requests was created by GetRequestsTab during construction, so the initial request
			// type can be applied here.
			_requests.Set(CurrentState.RequestTypeToOpen);

			SetLockedInfo(so);
		}

		protected override void Subscribe(UserReadGuard user)
		{
			// Counts as outside an alliance if either the alliance flag is false or no alliance id
			// is known.
			_userWasNotInAlliance = !user.Alliance.HasAlliance || !user.Alliance.UserAllianceId.HasValue;

			Subscriber.Enable(user.Alliance.OnChanged);
			Subscriber.Enable(user.Alliance.Help.OnChanged);
		}
		protected override void Refresh(UserReadGuard user)
		{
			var hasAnAlliance = HasAnAlliance.Set(user.Alliance.HasAlliance);
			if (hasAnAlliance && !user.Alliance.HasAlliance)
			{
				//User has left the alliance
				AppViewModel.Forms.Close();
				AppViewModel.Forms.Open(FormType.EmbassyForm, new State { TabToOpen = Tab.Alliances });
			}
			if (user.Alliance.UserAllianceId != null)
				this.AllianceId = user.Alliance.UserAllianceId.Value;
			AllianceHelpEnabled.Set(user.Alliance.Help.IsEnabled);
			RequestsCount.Set(_requests.GetRequestsCount(user));

			if (HasAnAlliance)
			{
				if (_userWasNotInAlliance)
				{
					// After joining, the info tab is forced and the context resubscribes. The
					// early return skips setting Tabs.Index and ShowSettings in this pass.
					CurrentState.TabToOpen = Tab.AllianceInfo;
					MarkAsDirtyAndResubscribe();
					return;
				}
				else
				{
					_userInAllianceLastRefresh = true;

					var rank = user.Alliance.UserRankId;
					if (rank != null)
					{
						UserCanSeeStatistics = user.Alliance.Permissions.HasPermission(rank.Value, AlliancePermissionType.Statistics);
						UserCanDiplomacy = user.Alliance.Permissions.HasPermission(rank.Value, AlliancePermissionType.Diplomatic);
					}

					if (_constructionHelpRequests != null)
						ConstructionHelpRequestsCount.Set(_constructionHelpRequests.GetRequestsCount(user));
				}
			}
			else
			{
				//Closing stuff
				if (_userInAllianceLastRefresh)
				{
					_userInAllianceLastRefresh = false;
					// After leaving, the Alliances tab is shown and its list is reset, once per
					// leave.
					CurrentState.TabToOpen = Tab.Alliances;

					if (_allianceTabContext != null)
						_allianceTabContext.TryToResetAlliances();
				}
			}

			// Relies on the enum order matching the tab order built in the constructor.
			Tabs.Index = (int)CurrentState.TabToOpen;

			// Settings appear only for the leader, and only when the stored AllianceId is the
			// user's current alliance.
			ShowSettings.Set(user.Alliance.HasAlliance && user.Alliance.Id == AllianceId && user.Alliance.UserRankId == AllianceMemberRankId.Leader);
		}

		protected virtual void SetLockedInfo(SceneObject so)
		{
		}
		protected virtual TabItem GetAllianceInfoTab()
		{
			var context = new AllianceInfoControlContext();
			return new TabItem(context, () =>
			{
				using (var user = AppModel.ReadUserOrUseCurrent())
					context.Set(user, AllianceId, UserCanSeeStatistics, UserCanDiplomacy);
			});
		}
		protected virtual TabItem GetAlliancesTab()
		{
			_allianceTabContext = new AlliancesTabContext();
			return new TabItem(_allianceTabContext, () =>
			{
				using (var user = AppModel.ReadUserOrUseCurrent())
					_allianceTabContext.UpdateCommandStatus(user);
				// This is the inner tab index of the alliances tab: 0 when the user has an
				// alliance, otherwise 1.
				_allianceTabContext.TabToOpen = HasAnAlliance ? 0 : 1;
			});
		}
		protected virtual TabItem GetBuildingInfoTab()
		{
			var context = new BuildingInfoTabContext(false);
			return new TabItem(context, () => context.Set(SoUserRef, TitleText));
		}
		protected virtual TabItem GetCreateAllianceTab()
		{
			return new TabItem(new CreateAllianceContext());
		}
		protected virtual TabItem GetRequestsTab()
		{
			_requests = new AllianceHelpRequestsContext();
			return new TabItem(_requests);
		}
		protected virtual TabItem GetConstructionRequestsTab()
		{
			_constructionHelpRequests = new ConstructionHelpRequestTabContext();
			return new TabItem(_constructionHelpRequests);
		}

		private TabItem CreateTabItem(Tab tab)
		{
			switch (tab)
			{
				case Tab.AllianceInfo:
					return GetAllianceInfoTab();
				case Tab.Alliances:
					return GetAlliancesTab();
				case Tab.BuildingInfo:
					return GetBuildingInfoTab();
				case Tab.CreateAlliance:
					return GetCreateAllianceTab();
				case Tab.Requests:
					return GetRequestsTab();
				case Tab.ConstructionRequests:
					return GetConstructionRequestsTab();

				default:
					// Reached only if a Tab value has no case here.
					throw new InvalidOperationException("Tab doesn't exists");
			}
		}

		private void OnTabIndexChange()
		{
			CurrentState.TabToOpen = (Tab)Tabs.Index;
			// Index 3 is Tab.Alliances in declaration order; switching to it resets the alliances
			// list.
			if (Tabs.Index == 3 && _allianceTabContext != null)
			{
				_allianceTabContext.TryToResetAlliances();
			}
		}

		public void OpenSettings()
		{
			AppViewModel.Forms.Open(FormType.AllianceSettingsForm, new AllianceSettingsContext.State { AllianceId = AllianceId });
		}
	}
}
