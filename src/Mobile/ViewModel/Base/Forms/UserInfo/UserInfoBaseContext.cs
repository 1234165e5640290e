/*
 * Base view model for a user info form with inventory, skills and profile tabs. Subclasses supply
 * the skills and profile contexts. The selected tab lives in the form state: Initialize and
 * Refresh apply it, and tab changes write it back and update the help text.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Core.ViewModel;
using System;
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo {
  public abstract class UserInfoBaseContext : FormContext<UserInfoBaseContext.State> {
    public readonly TabsContext Tabs;
    public readonly CharacterInventoryContext CharacterInventory;
    public readonly BoolProperty InventoryEnabled = new BoolProperty();

    public enum Tab {
      Inventory,
      Skills,
      Profile,
    }

    protected abstract IContext CreateProfileContext();
    protected abstract IContext CreateSkillsContext();

    protected UserInfoBaseContext() : this(new CharacterInventoryContext()) {
    }

    /// <summary>
    /// A flavour passes its own inventory context.
    /// </summary>
    protected UserInfoBaseContext(CharacterInventoryContext characterInventory) {
      CharacterInventory = characterInventory;
      // Tabs follow the enum's declaration order, so each tab index equals its enum value
      // (Inventory 0, Skills 1, Profile 2), which the int casts below rely on.
      var tabValues = (Tab[])Enum.GetValues(typeof(Tab));
      // The Create methods run here, during base construction, before any derived constructor
      // body.
      var tabs = new IContext[tabValues.Length];
      for(int i = 0; i < tabValues.Length; i++)
        tabs[i] = GetTabContext(tabValues[i]);
      Tabs = new TabsContext(tabs);
      Tabs.OnTabIndexChange += OnTabIndexChange;
    }

    protected override void Initialize(UserReadGuard user) {
      CheckEmptyState();

      TitleText.SetLocalizedValue(!AppModel.Settings.Features.Inventory.Enabled ? "forms-userInfo-title" : "forms-currentUserInfo-title");

      // With inventory disabled, the Skills tab (index 1) is forced whatever the stored tab;
      // Refresh does not repeat this check.
      Tabs.Index = (int)(!AppModel.Settings.Features.Inventory.Enabled ? Tab.Skills : CurrentState.TabToOpen);

      InventoryEnabled.Set(AppModel.Settings.Features.Inventory.Enabled);
      CharacterInventory.Set(AppModel.UserId);
    }

    protected override void Refresh(UserReadGuard user) {
      CheckEmptyState();
      Tabs.Index = (int)CurrentState.TabToOpen;
    }

    protected virtual void OnTabIndexChange() {
      // Saving the index lets Refresh reopen the same tab; the Profile tab leaves the help text as
      // it was.
      CurrentState.TabToOpen = (Tab)Tabs.Index;
      switch((Tab)Tabs.Index) {
        case Tab.Inventory:
          HelpText.Set("forms-formHero_helpEquipment");
        break;
        case Tab.Skills:
          HelpText.Set("forms-formHero_helpInfo");
        break;
      }
    }

    protected IContext GetTabContext(Tab tab) {
      switch(tab) {
        case Tab.Inventory:
          return CreateInventoryContext();
        case Tab.Profile:
          return CreateProfileContext();
        case Tab.Skills:
          return CreateSkillsContext();
        default:
          return null;
      }
    }

    protected virtual IContext CreateInventoryContext() {
      return CharacterInventory;
    }

    public override void OnBackClick() {
      // Back closes an open popup first, or does nothing while the waiting view is active.
      if(AppViewModel.CloseOpenedPopupOnBackClick(null) || AppViewModel.WaitingView.Active)
        return;
      AppViewModel.Forms.Close();
    }

    public class State {
      public Tab TabToOpen;

      /// <summary>
      /// New states open the Inventory tab.
      /// </summary>
      public State() : this(Tab.Inventory) {
      }

      public State(Tab tab) {
        TabToOpen = tab;
      }
    }
  }
}
