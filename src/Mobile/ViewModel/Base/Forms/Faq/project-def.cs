/*
 * Holds three groups of view-model code. The first is a support-ticket form. Its state switches it
 * between a list of ticket categories and a ticket-creation mode. In creation mode it fills a
 * subcategory drop-down and a server drop-down, and rebuilds per-subcategory input fields whenever
 * a subcategory is picked. On send it validates the input, joins the field texts with the
 * description, sends the ticket along with player and build metadata, and goes back to the
 * previous form. Next, a static helper offers checks that return whether an action may proceed and
 * open a form, alert or message box as a side effect. Last come two small gem item contexts that
 * copy parameters into bindable properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;

using Common = Assets.Core.ViewModel.Common;
using Dependencies = Assets.Core.Dependencies;

namespace Assets.Mobile.ViewModel.Base.Forms.Faq
{
    public class SupportTicketsManagerContext : FormContext<SupportTicketsManagerContext.State>
    {
        /// <summary>
        /// ShowTicketsList picks list mode or creation mode. In creation mode TicketCategory is
        /// dereferenced without a null check, so it must be set whenever ShowTicketsList is false.
        /// </summary>
        public class State
        {
            public bool ShowTicketsList;

            public KayakoRestApi.Core.Tickets.Extension.TicketCategory TicketCategory;
        }

        public readonly BoolProperty ShowTicketsList = new BoolProperty();
        public readonly StringProperty Theme = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty RequiredFieldsMessage = new StringProperty();
        public readonly StringProperty Subject = new StringProperty();
        public readonly StringProperty IssueDescription = new StringProperty();
        /// <summary>
        /// Filled only in list mode, from the support service's category collection.
        /// </summary>
        public readonly ContextList<SupportTicketTypeListItem> TicketCategories = new ContextList<SupportTicketTypeListItem>();
        public readonly StringProperty TicketDescription = new StringProperty();
        public readonly BoolProperty ShowFilters = new BoolProperty();
        public readonly BoolProperty ShowAttach = new BoolProperty();
        /// <summary>
        /// Holds cluster names in the order returned by AppModel.Auth.GetClusters; GetServerId maps
        /// the chosen name back to an id.
        /// </summary>
        public readonly DropDownContext ServerListContext = new DropDownContext();
        /// <summary>
        /// Titles of the current category's subcategories; the selected title is the key used to
        /// find the subcategory again.
        /// </summary>
        public readonly DropDownContext SubCategoriesList = new DropDownContext();
        /// <summary>
        /// Input fields built from the selected subcategory's TicketParams. Every one must be
        /// non-blank before sending, and their texts open the ticket message.
        /// </summary>
        public readonly ContextList<SubCategoryStringItemList> SubCategoryStringItems= new ContextList<SubCategoryStringItemList>();

        public SupportTicketsManagerContext()
        {
        }

        /// <summary>
        /// Each handler subscribed here is removed again in OnDisabled; keep the two methods
        /// paired, or handlers would pile up over repeated enable cycles.
        /// </summary>
        protected override void OnEnabled()
        {
            TitleText.SetLocalizedValue("forms-support-createTicket");
            RequiredFieldsMessage.SetLocalizedValue("forms-supportTicketManager-requiredFieldMessage");
            Subject.SetLocalizedValue("forms-supportTicketsManagerForm-theme");
            IssueDescription.SetLocalizedValue("forms-supportThemeManagerContext-description");
            SubCategoriesList.OnItemSelected += DummyRefresh;
            AppViewModel.KayakoSupport.OnAttachmentUpdated.Subscribe(AttachmentRefresh);
        }

        protected override void OnDisabled()
        {
            SubCategoriesList.OnItemSelected -= DummyRefresh;
            // Dropping the description and attachment here means the next opening does not show
            // data from an earlier ticket.
            TicketDescription.Set(null);
            AppViewModel.KayakoSupport.ClearAttachment();
            AppViewModel.KayakoSupport.OnAttachmentUpdated.Unsubscribe(AttachmentRefresh);
        }

        protected override void OnStateChanged()
        {
            // A null state leaves the form as it is.
            if (CurrentState == null)
                return;

            // ClearData runs before either mode is filled, so lists and inputs from the previous
            // state never mix with the new ones.
            ClearData();
            ShowTicketsList.Set(CurrentState.ShowTicketsList);
            if (ShowTicketsList)
                ShowCategoriesOnStateChanged();
            else
                CreateTicketOnStateChanged();
        }

        /// <summary>
        /// Runs on each subcategory pick and at the end of creation setup. It does nothing until
        /// the support service reports it is initialized, and otherwise rebuilds the input fields
        /// for the currently selected subcategory title.
        /// </summary>
        private void DummyRefresh()
        {
            if (AppViewModel.KayakoSupport.IsInited == false)
                return;

            if (CurrentState.TicketCategory.SubCategories != null)
                SetStringItems();
        }

        /// <summary>
        /// Called through OnAttachmentUpdated, so the attach indicator follows whatever the support
        /// service currently holds.
        /// </summary>
        private void AttachmentRefresh()
        {
            ShowAttach.Set(AppViewModel.KayakoSupport.HasAttachemt);
        }

        private void ShowCategoriesOnStateChanged()
        {
            TicketCategories.Set(AppViewModel.KayakoSupport.TicketCategories);
        }

        /// <summary>
        /// Order matters: both drop-downs are filled before ShowFilters reads their item counts
        /// (for example, no clusters and no subcategories gives 0 and 0, hiding the filters), and
        /// DummyRefresh runs last so the input fields match the subcategory selected at index 0.
        /// </summary>
        private void CreateTicketOnStateChanged()
        {
            if (CurrentState.TicketCategory.Description != null)
                TicketDescription.Set(CurrentState.TicketCategory.Description.Text);
            if (CurrentState.TicketCategory.SubCategories != null)
                SetSubCategoriesList();

            GetServerList();

            ShowFilters.Set(ServerListContext.DropDownList.ItemsCount > 0 || SubCategoriesList.DropDownList.ItemsCount > 0);

            DummyRefresh();
        }

        /// <summary>
        /// On valid input the ticket is handed to the support service, then RemovePrevious and
        /// OpenPrevious return to the earlier form. On invalid input a red message box is shown and
        /// the form stays open with its data.
        /// </summary>
        public void OnSend()
        {
            var inputIsOk = UserInputIsOk();
            if (inputIsOk)
            {
                var message = CreateTicketText();
                var subCategoryId = GetSubcategoryId();
                var currentServerId = GetServerId();

                AppViewModel.KayakoSupport.CreateTicket(Theme, message, CurrentState.TicketCategory.Id, subCategoryId, currentServerId, GetMetadata());

                AppViewModel.Forms.RemovePrevious();
                AppViewModel.Forms.OpenPrevious();
            }
            else
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-supportTicketsManagerForm-cantCreateNewTicket"), Common.Misc.DialogResult.Ok, true, null, null, null, false, Common.Navigation.ButtonColor.Red);
            }
        }

        private bool UserInputIsOk()
        {
            // Description and Theme are implicitly converted to string here; a null or empty value
            // counts as missing.
            var descriptionIsEmpty = string.IsNullOrEmpty(Description);
            var themeIsEmpty = string.IsNullOrEmpty(Theme);
            var allItemsFilled = AllSubCategoriesAreFilled();

            return !descriptionIsEmpty && !themeIsEmpty && allItemsFilled;
        }

        private bool AllSubCategoriesAreFilled()
        {
            // A whitespace-only value such as "  " fails because it trims to an empty string. With
            // no subcategory fields, All returns true, so only theme and description are then
            // required.
            return SubCategoryStringItems.List.All(item => { return !string.IsNullOrEmpty(item.Text.Value) && !string.IsNullOrEmpty(item.Text.Value.Trim()); });
        }

        /// <summary>
        /// The callback only shows the permission-denied message; a chosen attachment comes back
        /// through OnAttachmentUpdated and AttachmentRefresh.
        /// </summary>
        public void OnAddScreenshot()
        {
            AppViewModel.KayakoSupport.ChooseAttachment(() =>
            {
                const Common.Navigation.ButtonColor alertPopupButtonColor = Common.Navigation.ButtonColor.Red;
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-supportDialogForm-permissionsNotGranted"), Common.Misc.DialogResult.Ok, true, null, null, null, false, alertPopupButtonColor);
            }
            );
        }

        public void RemoveAttachment()
        {
            AppViewModel.KayakoSupport.ClearAttachment();
        }

        public void OnUrlClick()
        {
            // Reads Description.Url without the null check CreateTicketOnStateChanged applies to
            // Description.
            UnityEngine.Application.OpenURL(CurrentState.TicketCategory.Description.Url);
        }

        /// <summary>
        /// Resets user input, the attach flag and both lists so a new state starts empty; the
        /// server drop-down is left for GetServerList to overwrite.
        /// </summary>
        void ClearData()
        {
            Description.Set(string.Empty);
            Theme.Set(string.Empty);
            ShowAttach.Set(false);
            TicketCategories.Clear();
            SubCategoryStringItems.Clear();
            SubCategoriesList.DropDownList.Clear();
        }

        /// <summary>
        /// Each subcategory field's input becomes one line, followed by the description: fields "A"
        /// and "B" with description "C" give A, B and C each on its own line, in field order.
        /// </summary>
        string CreateTicketText()
        {
            var txtBuilder = new System.Text.StringBuilder();
            SubCategoryStringItems.List.Select(item => item.GetInputText()).Aggregate(txtBuilder, (builder, s) => builder.AppendLine(s));
            txtBuilder.AppendLine(Description);
            return txtBuilder.ToString();
        }

        void SetSubCategoriesList()
        {
            // Titles keep the order of SubCategories; since lookups go by title, duplicate titles
            // would always resolve to the first match.
            var subCategoryTitles = CurrentState.TicketCategory.SubCategories.Select(s => s.Title).ToList();
            SubCategoriesList.Set(subCategoryTitles, 0, false);
        }

        /// <summary>
        /// Copies each cluster's display name in list order into the drop-down; a null cluster list
        /// leaves the drop-down as it was.
        /// </summary>
        void GetServerList()
        {
            var servers = AppModel.Auth.GetClusters();

            if (servers == null)
                return;

            var currentClientsLength = servers.Count;
            var clusters = new string[currentClientsLength];
            for (var i = 0; i < currentClientsLength; i++)
                clusters[i] = servers[i].Details.Name;

            ServerListContext.Set(clusters);
        }

        void SetStringItems()
        {
            // If no subcategory has the selected title, the previous input fields stay in place.
            var selectedSubCategory = CurrentState.TicketCategory.SubCategories.FirstOrDefault(t => t.Title.Equals(SubCategoriesList.CurrValue));

            if (selectedSubCategory == null)
                return;

            SubCategoryStringItems.Set(selectedSubCategory.TicketParams);
        }

        /// <summary>
        /// Yields null when the category has no subcategories or none matches the selected title,
        /// so the ticket is sent without a subcategory id.
        /// </summary>
        int? GetSubcategoryId()
        {
            if (CurrentState.TicketCategory.SubCategories == null)
                return null;

            var selectedSubCategory = CurrentState.TicketCategory.SubCategories.FirstOrDefault(s => s.Title.Equals(SubCategoriesList.CurrValue.Value));

            return selectedSubCategory == null ? (int?)null : selectedSubCategory.Id;
        }

        /// <summary>
        /// Fetches the clusters again and matches by display name, the first match winning; an
        /// empty list or no match sends the ticket without a server id.
        /// </summary>
        int? GetServerId()
        {
            var servers = AppModel.Auth.GetClusters();

            if (servers == null || servers.Count <= 0)
                return null;

            var srv = servers.FirstOrDefault(server => server.Details.Name.Equals(ServerListContext.CurrValue));

            if (srv == null)
                return null;

            return srv.Id;
        }

        /// <summary>
        /// Game fields are added only while AppModel.IsActive, account fields only when a saved
        /// login exists, and Version and AppName in every case. Dictionary.Add throws on a repeated
        /// key, so each key must appear once.
        /// </summary>
        Dictionary<string, string> GetMetadata()
        {
            var details = new Dictionary<string, string>();
            if (AppModel.IsActive)
            {
                // The using block disposes the read guard as soon as the player fields are copied
                // out.
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    details.Add("PlayerId", user.Id.ToString());
                    details.Add("Name", user.Sector.Name);
                    details.Add("Level", user.Experience.Level.ToString());
                    // A player without a map position is reported as "undefined" instead of being
                    // left out.
                    details.Add("Coordinates",  user.MapPos == null ? "undefined" : user.MapPos.ToString());
                    details.Add("DepositsCount", user.Stats.Deposits.Count.ToString());
                }
                details.Add("SegmentId", AppModel.Settings.GameServer.Segments.CurrentId.ToString());
            }


            var savedUser = AppModel.Auth.GetCurrent();

            if (savedUser != null)
            {

                // The server id is added only when a current cluster id exists; a null value skips
                // the key.
                var server = AppModel.Auth.GetCurrentClusterId();

                if (server != null)
                    details.Add("ServerId", server.Value.ToString());

                if (savedUser.Credentials != null)
                    details.Add("SocialId", savedUser.Credentials.Id.ToString());
                if (savedUser.GlobalCredentials != null)
                    details.Add("Email", savedUser.GlobalCredentials.Email);
            }

            details.Add("Version", Dependencies.Build.BuildSettings.ClientVersion);
            details.Add("AppName", Dependencies.Build.BuildSettings.BundleIdentifier);
            return details;
        }
    }
}

namespace Assets.Mobile.ViewModel.Base.Forms
{
    /// <summary>
    /// Each check returns true when the caller may go on. Most false results first open a form,
    /// alert or message explaining why; IsBankCanBeShown returns false silently when the bank form
    /// is already current.
    /// </summary>
    public static class FormsHelper
    {
        /// <summary>
        /// Returns whether the player's sector has a radar station. When it is missing, an alert
        /// offers to open the building shop; the shop's target slot is read from a fresh user guard
        /// only when the button is pressed.
        /// </summary>
        public static bool RadarValidateOpend(UserReadGuard user)
        {
            var radarBuilding = user.Sector.GetBuildingByType(SceneObjectTypeId.RadarStation);
            if (radarBuilding == null)
            {
                AppViewModel.Alerts.Open(PopupType.AlertPopup, new Common.Contextes.States.AlertPopupContextState()
                {
                    Buttons = Common.Misc.DialogResult.Ok,
                    FirstButtonText = Localizer.Instance.Localize("forms-radar-radarMissingGoToBuildingShop"),
                    IsCancellable = true,
                    Message = Localizer.Instance.Localize("forms-radar-openRadarMissingError"),
                    OnDialogResult = (result) =>
                    {
                        // Any result other than Ok just closes the alert.
                        if (result != Common.Misc.DialogResult.Ok)
                            return;
                        int? targetId = null;
                        using (var readUser = AppModel.ReadUser())
                        {
                            targetId = readUser.Sector.GetTargetSlot(SceneObjectTypeId.RadarStation);
                        }
                        AppViewModel.Forms.Open(FormType.BuildingShopForm, new BuildingShop.BuildingShopContext.State()
                        {
                            SlotId = targetId,
                        });
                    }
                });
            }

            return radarBuilding != null;
        }

        /// <summary>
        /// Checks run in order. An already open bank form gives false. An active treasure event
        /// without a gift discount opens the treasure box form, unless it is current, and gives
        /// false. Visible products give true. Anything else shows a red "not available" message.
        /// </summary>
        public static bool IsBankCanBeShown(UserReadGuard user)
        {
            var currentForm = AppViewModel.Forms.CurrentForm;
            if (currentForm != null && currentForm.Type == FormType.BankForm)
                return false;

            var showTreasureBank = user.GlobalEvents.Treasure != null && user.GlobalEvents.GiftDiscount == null;

            if (showTreasureBank)
            {
                if (currentForm != null && currentForm.Type == FormType.TreasureBoxForm)
                    return false;
                AppViewModel.Forms.Open(FormType.TreasureBoxForm, null);
                return false;
            }

            var products = AppModel.Payments.GetVisibleProducts(user);
            if ((products != null) && (products.Any()))
                return true;

            AppViewModel.Dialogs.OpenMessageBox(Localizer.SafeLocalize("forms-bank-notAvailable"), Common.Misc.DialogResult.Ok, true, null, null, null, false, Common.Navigation.ButtonColor.Red);
            return false;
        }

        /// <summary>
        /// The event selector opens only when there is an event to show in it, finished ones
        /// included; otherwise a message says so.
        /// </summary>
        public static bool CheckCanOpenEventForm(UserReadGuard user)
        {
            // The third argument lets finished events count as something to show.
            if (Helpers.GlobalEventsHelper.GetGlobalEventContextToShow(user, null, true) != null)
                return true;

            AppViewModel.Dialogs.OpenMessageBox(Localizer.SafeLocalize("forms-globalEventSelector-noEvents"), Common.Misc.DialogResult.Ok, true, null, null, null, false, Common.Navigation.ButtonColor.Red);
            return false;
        }

        /// <summary>
        /// Three outcomes. With no building of this type, the info form opens for the type and its
        /// target slot, and the result is false. A finished building gives true. An unfinished
        /// building opens the info form for that building, and the result is false.
        /// </summary>
        public static bool ValidateBuildingExistance(int buildingTypeId)
        {
            SceneObject exsitsBuilding;
            int? slotId;
            using (var user = AppModel.ReadUser())
            {
                exsitsBuilding = user.Sector.GetBuildingByType(buildingTypeId);
                slotId = user.Sector.GetTargetSlot(buildingTypeId);
            }
            if (exsitsBuilding == null)
            {
                AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfo.BuildingInfoContext.State(StaticData.GetObjectType(buildingTypeId), slotId));
                return false;
            }

            if (exsitsBuilding.IsBuilt)
                return true;
            UserRef<SceneObject> buildingRef;
            // A second read guard is opened because the first one is already disposed, and UserRef
            // is built from a guard.
            using (var user = AppModel.ReadUser())
            {
                buildingRef = new UserRef<SceneObject>(user, exsitsBuilding);
            }
            AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfo.BuildingInfoContext.State(buildingRef));
            return false;
        }

        /// <summary>
        /// A null target is ignored. Both alliance-help flags are read under one guard. When help
        /// is enabled and the limit for this type and target is not reached, the help popup opens.
        /// Otherwise a message box appears, where a Cancel result opens the embassy form with the
        /// request type in its state.
        /// </summary>
        public static void OnCallAllianceHelp(long? targetId, AllianceHelpRequestTypeId helpRequestType)
        {
            if (targetId == null)
                return;
            bool isLimitReached;
            bool isEnabled;

            using (var user = AppModel.ReadUser())
            {
                isEnabled = user.Alliance.Help.IsEnabled;
                isLimitReached = user.Alliance.Help.IsLimitReached(helpRequestType, targetId);
            }

            if (isEnabled && !isLimitReached)
            {
                AppViewModel.Popups.Open(PopupType.AttackAllianceHelpPopup, new Popups.AllianceHelp.AllianceHelpPopupBaseContext.State(helpRequestType, targetId.Value));
                return;
            }

            const Common.Navigation.ButtonColor dialogPopupButtonColor = Common.Navigation.ButtonColor.Red;
            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-allianceHelpRequst-validation-unavailable"), Common.Misc.DialogResult.Ok | Common.Misc.DialogResult.Cancel, true,
                (result) =>
                {
                    if (result == Common.Misc.DialogResult.Cancel)
                    {
                        AppViewModel.Forms.Open(FormType.EmbassyForm, new Embassy.EmbassyContext.State(helpRequestType));
                    }
                },
                Localizer.Instance.Localize("popup-allianceHelpRequst-validation-button-goToRequests"), null, false, dialogPopupButtonColor);
        }
    }
}

namespace Assets.Mobile.ViewModel.Base.Forms.Gems
{
    /// <summary>
    /// Maps gem parameters to bindable properties. IconIndex is Level minus one, so level 1 uses
    /// icon 0. TypeIndex is TypeId minus SceneObjectTypeId.GemCats, so a TypeId equal to GemCats
    /// gives 0.
    /// </summary>
    public class GemContext : SimpleContext, ISettableContext<GemContext.Params>
    {
        public readonly LongProperty Id = new LongProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty TypeIndex = new IntProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly BoolProperty GemEnabled = new BoolProperty();
        public readonly StringProperty GemsLevel = new StringProperty();

        public GemContext()
        {
        }

        public void Set(Params values)
        {
            Id.Set(values.Id);
            TypeId.Set(values.TypeId);
            Level.Set(values.Level);
            IconIndex.Set(values.Level - 1);
            TypeIndex.Set(values.TypeId - SceneObjectTypeId.GemCats);
            GemEnabled.Set(values.Enabled);
            GemsLevel.Set(Localizer.Instance.Localize("froms-gems-gemItem-level", values.Level));
        }

        /// <summary>
        /// Only IconIndex is reset, to -1; the other properties keep their last values.
        /// </summary>
        public void Clear()
        {
            IconIndex.Set(-1);
        }

        public class Params
        {
            public long Id;
            public int TypeId;
            public int Level;
            public bool Enabled;
        }
    }

    /// <summary>
    /// Set always turns Enable off, whatever the parameters, and OnClick only writes a log line.
    /// </summary>
    public class GemItemContext : SimpleContext, ISettableContext<GemItemContext.Params>
    {
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty Count = new IntProperty();
        public readonly StringProperty Level = new StringProperty();

        public readonly BoolProperty Enable = new BoolProperty();

        public GemItemContext()
        {
        }

        public void Set(Params value)
        {
            IconIndex.Set(value.GemIconIndex);
            Count.Set(value.GemsCount);
            Level.Set(Localizer.Instance.Localize("froms-gems-gemItem-level", value.GemLevel));
            Enable.Set(false);
        }

        public void OnClick()
        {
            Log.Info("WAS SELECTED GEM !");
        }

        public class Params
        {
            public int GemIconIndex;
            public int GemsCount;
            public int GemLevel;
        }

        /// <summary>
        /// The logger is created once per type, named after the declaring type found through
        /// reflection.
        /// </summary>
        private static readonly Dependencies.Logging.ILog Log = Dependencies.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
