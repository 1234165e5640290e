/*
 * Runs the gem building form, which switches among three tabs: building info, gem activation and
 * gem crafting. Initialize binds the form to the first gem activator building and wires up the
 * child contexts. Refresh then picks the tab from the saved state, and ChangeTabIndex enables that
 * tab, disables the previous one and sets the mode and selection callback of the shared gem
 * storage list. Gems picked in storage come back through OnGemSeleted, which checks max level and
 * lab level before passing them to the activation or crafting control. Virtual hooks let
 * subclasses replace the crafting control, the building info and the low-level warning.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.Gems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Helpers.Gems;

namespace Assets.Mobile.ViewModel.Base.Forms.Gems
{
    public class GemsFormContext : FormContext<GemsFormContext.State>
    {
        public readonly IntProperty TabIndex = new IntProperty();
        public readonly BuildingInfo.BuildingInfoTabContext BuildingInfo = new BuildingInfo.BuildingInfoTabContext(false);
        public readonly GemsActivationControlContext GemsActivationControl = new GemsActivationControlContext();
        /// <summary>
        /// Filled in Initialize by SetGemsCraftingControll, which a subclass can override to supply
        /// its own crafting control.
        /// </summary>
        public readonly VariableContext<GemsCraftingControlContext> GemsCraftingControl = new VariableContext<GemsCraftingControlContext>(null);

        public readonly GemsStorageControlContext GemsStorageControl = new GemsStorageControlContext();
        public readonly BoolProperty GemsStorageEnabled = new BoolProperty();

        /// <summary>
        /// The only child that the form enables or disables as a whole. The storage list is toggled
        /// separately by ChangeTabIndex.
        /// </summary>
        private IContext _currentTab;
        /// <summary>
        /// Stays null until Initialize runs. While it is null, ChangeTabIndex updates
        /// GemsStorageEnabled and nothing else.
        /// </summary>
        private IContext _gemsStorage;
        private UserRef<SceneObject> _userRef;

        protected override void Initialize(UserReadGuard user)
        {
            // A form opened without a gem activator building throws instead of showing empty tabs.
            var so = user.Sector.GetBuildingByType(SceneObjectTypeId.GemActivator, 0);
            if (so == null)
            {
                throw new Exception("SceneObject not found");
            }

            SetGemsCraftingControll();
            TitleText.Set(Localizer.Instance.Localize("forms-gems-formTitle"));
            _userRef = new UserRef<SceneObject>(user, so);
            SetBuildingInfo(_userRef, (string) TitleText, so.GraphicsInfo.SlotId);
            _gemsStorage = GemsStorageControl;
            SetLockedInfo(so);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // While a quest targets the gem activator building, the Info tab is forced. Otherwise
            // the tab saved in the state is reopened.
            var tab = !QuestsUtils.CheckTargetBuilding(SceneObjectTypeId.GemActivator) ? CurrentState.TabToOpen : Tab.Info;
            // When Set returns false, the tab is set up directly here. A true result leaves the
            // work to TabIndexOnChange, which OnEnabled subscribes.
            if (!TabIndex.Set((int) tab))
            {
                ChangeTabIndex();
            }
        }

        protected override void OnEnabled()
        {
            TabIndex.OnChange += TabIndexOnChange;
        }

        protected override void OnDisabled()
        {
            TabIndex.OnChange -= TabIndexOnChange;
        }

        /// <summary>
        /// Only the current tab follows the form's enable state; the other tab contexts stay as
        /// ChangeTabIndex left them.
        /// </summary>
        protected override void EnableChildren()
        {
            if (_currentTab != null)
            {
                _currentTab.Enable();
            }
        }

        protected override void DisableChildren()
        {
            if (_currentTab != null)
            {
                _currentTab.Disable();
            }
        }

        protected virtual void SetGemsCraftingControll()
        {
            GemsCraftingControl.SetValue(new GemsCraftingControlContext());
        }

        /// <summary>
        /// The dialog's Ok switches to the Info tab, where the building is shown. gemId is not used
        /// here.
        /// </summary>
        protected virtual void ShowLowGemLabLevelWarning(long gemId)
        {
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-gems-craftingGemPopup-attentionArticle-gemHighLevel"),
                DialogResult.Ok, true, result =>
                {
                    if (result == DialogResult.Ok)
                    {
                        TabIndex.Set((int) Tab.Info);
                    }
                },
                null,
                Localizer.Instance.Localize("popups-gems-activationGemPopup-buttonUpdateBuildingLabel"),
                buttonColor: ButtonColor.Red);
        }

        protected virtual void SetBuildingInfo(UserRef<SceneObject> userRef, string title, int slotId)
        {
            BuildingInfo.Set(userRef, title);
        }

        /// <summary>
        /// Empty hook that subclasses can override to show lock info for the building.
        /// </summary>
        protected virtual void SetLockedInfo(SceneObject so)
        {

        }

        protected void OnGemSeleted(long gemId, int gemTypeId, int gemLevel)
        {
            // On the Info tab the storage is disabled, so selections are ignored.
            if (!GemsStorageEnabled.Value)
            {
                return;
            }

            switch (TabIndex.Value)
            {
                case (int)Tab.Activation:
                    GemsActivationControl.OnGemSelected(gemId, gemTypeId, gemLevel);
                    break;
                case (int)Tab.Crafting:
                    // Gem levels run from 1 up to the number of level infos, so a gem at that
                    // number has no next level to craft.
                    var lvlCounter = StaticData.GetObjectType(gemTypeId).GemInfo.LevelInfos.Length;
                    if (gemLevel == lvlCounter)
                    {
                        AppViewModel.Dialogs.OpenMessageBox(
                            Localizer.Instance.Localize("forms-gems-craftingGemsControl-conformationMessage-gemHasHighestLevel"),
                            DialogResult.Ok,
                            true,
                            buttonColor: ButtonColor.Red);
                        return;
                    }

                    int labLevel;

                    using (var userReadGuard = AppModel.ReadUser())
                    {
                        // Reads the level of the first gem activator building. The guard is
                        // disposed before the level checks run.
                        var so = userReadGuard.Sector.Buildings.FirstOrDefault(p => p.TypeId == SceneObjectTypeId.GemActivator);
                        labLevel = so.Level;
                    }

                    // Crafting produces gemLevel + 1, so the lab must reach the level GemsHelper
                    // requires for the result, not for the selected gem.
                    var requaredLevel = GemsHelper.GetRequiredGemLabLevel(labLevel, gemLevel + 1);
                    if (labLevel < requaredLevel)
                    {
                        ShowLowGemLabLevelWarning(gemId);
                    }
                    else
                    {
                        GemsCraftingControl.Value.OnGemSelected(gemId, gemTypeId, gemLevel);
                    }

                    break;
            }
        }

        protected void OnButtonBlackMarketClick()
        {
            AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Categories.GemChests));
        }

        private void TabIndexOnChange()
        {
            ChangeTabIndex();
        }

        private void ChangeTabIndex()
        {
            var tab = (Tab) TabIndex.Value;
            // Storage stays enabled on both the Activation and Crafting tabs.
            GemsStorageEnabled.Set(tab != Tab.Info);

            if (_gemsStorage == null)
            {
                return;
            }

            var previousTab = _currentTab;
            switch (tab)
            {
                case Tab.Info:
                    HelpText.Set(string.Empty);
                    _currentTab = BuildingInfo;
                    // Info puts the storage into State.None with no callback, then disables it.
                    GemsStorageControl.Set(new GemsStorageControlContext.Params {StorageState = GemsStorageControlContext.State.None});
                    _gemsStorage.Disable();
                    break;
                case Tab.Activation:
                    HelpText.Set("forms-gems-activationGemsControlHelp");
                    _currentTab = GemsActivationControl;
                    GemsStorageControl.Set(new GemsStorageControlContext.Params {StorageState = GemsStorageControlContext.State.Activation, GemSeletedAction = OnGemSeleted});
                    _gemsStorage.Enable();
                    break;
                case Tab.Crafting:
                    HelpText.Set("forms-gems-craftingGemsControl-help");
                    // Switching into Crafting always drops any half-filled craft selection.
                    GemsCraftingControl.Value.Clear();
                    _currentTab = GemsCraftingControl;
                    GemsStorageControl.Set(new GemsStorageControlContext.Params {StorageState = GemsStorageControlContext.State.Crafting, GemSeletedAction = OnGemSeleted});
                    _gemsStorage.Enable();
                    break;
                default:
                    // Any TabIndex value outside the enum, such as 3, throws here.
                    throw new InvalidOperationException("Tab doesn't exists");
            }

            // The previous tab is disabled only when it differs, so reselecting the same tab is
            // not disabled before Enable is called on it again.
            if (previousTab != null && previousTab != _currentTab)
            {
                previousTab.Disable();
            }

            _currentTab.Enable();
            // Saving the tab lets the next Refresh reopen it.
            CurrentState.TabToOpen = tab;
        }

        /// <summary>
        /// Values are stored in TabIndex as ints: Info 0, Activation 1, Crafting 2.
        /// </summary>
        public enum Tab
        {
            Info,
            Activation,
            Crafting
        }

        public class State
        {
            public Tab TabToOpen;

        }
    }
}
