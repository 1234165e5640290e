/*
 * Drives the virality building form, which has four tabs in the order of the Tab enum. State
 * chooses the tab to open from Facebook status and gift availability, and Initialize applies that
 * choice once the virality building is found in the user's sector. Each TabItem is created once in
 * the constructor, together with an action that prepares or checks its content. Refresh keeps the
 * gift count and the count of claimable friend-achievement rewards up to date.
 */
using System;
using Assets.Core.Model;
using Model = Assets.Core.Model;
using Assets.Core.Model.Common.SocialInteraction.Facebook;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Core.ViewModel.Common.Navigation;
using System.Linq;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using JetBrains.Annotations;

namespace Assets.Mobile.ViewModel.Base.Forms.Virality
{
	public class ViralityContext : FormContext<ViralityContext.State>
	{
		public class State
		{
			public Tab TabToOpen;

			public State() : this(false)
			{
			}

			public State(Tab tabToOpen)
			{
				TabToOpen = tabToOpen;
			}

			/// <summary>
			/// A forced open goes to Gifts whenever Facebook is connected. Otherwise Gifts opens
			/// only if gifts have been received, or if some Facebook friend has not yet been sent a
			/// gift today. In every other case the form opens on ViralityInfo.
			/// </summary>
			public State(bool forceOpened)
			{
				if (forceOpened)
				{
					// The parameterless constructor calls this one with false.
					TabToOpen = !AppViewModel.Facebook.IsConnected ? Tab.ViralityInfo : Tab.Gifts;
				}
				else
				{
                    bool hasGifts;
				    
					using (var user = Model.AppModel.ReadUser())
                        hasGifts = user.Stats.FreeGifts != null && AppViewModel.Facebook.IsConnected && user.Stats.FreeGifts.Gifts.Count > 0;

				    if (!hasGifts)
				    {
				        using (var user = Model.AppModel.ReadUser())
				            hasGifts = Model.AppModel.Social.Facebook.IsLoggedIn && Model.AppModel.Social.Facebook.Friends != null &&
                                (Model.AppModel.Social.Facebook.Friends.Any(f => !string.IsNullOrEmpty(f.SocialId) && !user.Stats.FreeGifts.SentToSocialIdsToday.Contains(f.SocialId)));
				    }

				    TabToOpen = !hasGifts ? Tab.ViralityInfo : Tab.Gifts;
				}
			}
		}

		public enum Tab
		{
			BuildingInfo,
			ViralityInfo,
			InvitedFriends,
			Gifts
		}
		
		private UserRef<SceneObject> _objectRef;

		public readonly IntProperty IncomeTabTitle = new IntProperty();
		public readonly IntProperty RewardsCount = new IntProperty();
		public readonly BoolProperty CanUseFacebook = new BoolProperty();

		public readonly TabsContextExtended Tabs;

		public ViralityContext()
		{
			// The tabs are built in enum order, so a Tab value cast to int is also its index in
			// Tabs. Initialize and the State tab selection rely on this.
			var values = (Tab[]) Enum.GetValues(typeof (Tab));

            var tabContexts = new TabItem[values.Length];

			for (var i = 0; i < values.Length; i++)
				tabContexts[i] = CreateTab(values[i]);

			Tabs = new TabsContextExtended(tabContexts);
		}

		protected override void Initialize(Model.Gameplay.UserReadGuard user)
		{
			CheckEmptyState();

            var sceneObject = user.Sector.GetBuildingByType(SceneObjectTypeId.VIRALITY_BUILDING_ID);

		    // If the user has no virality building, the method returns here: no object reference,
		    // title or tab index is set.
		    if (sceneObject == null)
		        return;

            _objectRef = new UserRef<SceneObject>(user, sceneObject);

			TitleText.Set(sceneObject.Type.Name);

			CanUseFacebook.Set(AppViewModel.Facebook.CanUse);

			// When Facebook cannot be used, the Facebook-based tabs are bypassed by forcing
			// ViralityInfo, whatever State asked for.
			if (!AppViewModel.Facebook.CanUse)
				CurrentState.TabToOpen = Tab.ViralityInfo;

			Tabs.Index = (int) CurrentState.TabToOpen;
		}

		protected override void Subscribe(Model.Gameplay.UserReadGuard user)
		{
			Subscriber.Enable(user.Stats.OnFreeGiftsChanged);
			Subscriber.Enable(user.Stats.OnAchievementsChanged);
		}

		protected override void Refresh(Model.Gameplay.UserReadGuard user)
		{
			// Received gifts are counted only while Facebook is connected. Otherwise the gift
			// count shows zero.
			IncomeTabTitle.Set(user.Stats.FreeGifts != null && AppViewModel.Facebook.IsConnected ? user.Stats.FreeGifts.Gifts.Count : 0);
			// Counts the achievements of the two friend types, FriendsRegistered and
			// FriendsReached15, whose prize is available.
			RewardsCount.Set(user.Stats.Achievements.Count(a => (a.TypeId == AchievementTypeId.FriendsRegistered || a.TypeId == AchievementTypeId.FriendsReached15) && a.IsPrizeAvailable));
		}

		private TabItem CreateTab(Tab tab)
		{
			switch (tab)
			{
				case Tab.BuildingInfo:
					return CreateBuildingInfoTab();
				case Tab.ViralityInfo:
					return CreateViralityInfoTab();
				case Tab.InvitedFriends:
					return CreateInvitedFriendsTab();
				case Tab.Gifts:
					return CreateGiftsTab();
				default:
					throw new InvalidOperationException("Tab doesn't exists");
			}
		}
		
		[NotNull]
		protected virtual TabItem CreateBuildingInfoTab()
		{
			var context = new BuildingInfoTabContext(false);

			// The lambda reads _objectRef and TitleText when it runs rather than when it is
			// created, so it sees the reference that Initialize sets.
			return new TabItem(context, () => context.Set(_objectRef, TitleText));
		}

		[NotNull]
		protected virtual TabItem CreateViralityInfoTab()
		{
			var context = new ViralityInfoTabContext();

			return new TabItem(context, () => context.SetBlockTitlesMode(true));
		}

		[NotNull]
		protected virtual TabItem CreateInvitedFriendsTab()
		{
			return new TabItem(new InvitedFriendsTabContext());
		}

		[NotNull]
		protected virtual TabItem CreateGiftsTab()
		{
			// When the Facebook permission check fails, the callback sends the user back to the
			// tab they were on before.
			Action callback = () => { Tabs.Index = Tabs.PreviousIndex; };

			return new TabItem(new ViralityGiftsTabContext(), () =>
			{
				AppViewModel.Facebook.CheckFacebookPermissions(callback);
			});
		}
	}
}
