/*
 * A form that shows another user's profile and character inventory as two tabs, chosen by user id.
 * The constructor and Refresh both throw while the app model is active and static data is missing.
 * Initialize picks the starting tab and the title from the inventory feature flag. Refresh passes
 * the state's user id to both sub-contexts.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo
{
	public class AnotherUserInfoContext : FormContext<AnotherUserInfoContext.State>
	{
		public class State
		{
			public long UserId;
		}

		public readonly TabsContext Tabs;
		public readonly AnotherUserProfileContext Profile = new AnotherUserProfileContext();
		public readonly CharacterInventoryContext CharacterInventory = new CharacterInventoryContext();

		public readonly BoolProperty UserGameDataEnabled = new BoolProperty();

		/// <summary>
		/// The values match the positions of Profile and CharacterInventory in the tabs array built
		/// in the constructor.
		/// </summary>
		private enum Tab { UserProfile, UserCharacter }

		public AnotherUserInfoContext()
		{
			if (AppModel.IsActive && StaticData.Current == null)
				throw new InvalidOperationException("Cannot init UserInfo without StaticData");

			Tabs = new TabsContext(new IContext[] { Profile, CharacterInventory });
		}

		protected override void Initialize(UserReadGuard user)
		{
			base.Initialize(user);
			// With inventory disabled, the profile tab opens under the user-info title. Otherwise
			// the character tab opens under the another-user title.
			Tabs.Index = !AppModel.Settings.Features.Inventory.Enabled ? (int) Tab.UserProfile : (int) Tab.UserCharacter;
			UserGameDataEnabled.Set(AppModel.Settings.Features.Inventory.Enabled);

			TitleText.SetLocalizedValue(!AppModel.Settings.Features.Inventory.Enabled ? "forms-userInfo-title" : "forms-anotherUserInfo-title");
		}
		protected override void Refresh(UserReadGuard user)
		{
			if (AppModel.IsActive && StaticData.Current == null)
				throw new InvalidOperationException("Cannot init UserInfo without StaticData");

			// A state must have been supplied to the form before Refresh runs.
			if (CurrentState == null) throw new InvalidOperationException("CurrentState is null");
			
			Profile.Set(CurrentState.UserId);
			CharacterInventory.Set(CurrentState.UserId);
		}
	}
}
