/*
 * Backs the leader's alliance settings form. Initialize copies the alliance's current texts,
 * level, names and language into the properties once per opening. Refresh runs on alliance and
 * member changes: it closes the form for anyone but this alliance's leader, rebuilds the language
 * list and finds the next member extension. The private language choice and extension are shared
 * by the handlers: save, the new-members toggle, the priced rename and extension buying, which go
 * through the mini bank check.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.ProfanityFilter;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceSettings
{
    /// <summary>
    /// The leader's settings of the own alliance: descriptions, entry level, language and whether
    /// new members may join, the alliance's name, and buying more member places.
    /// </summary>
    public class AllianceSettingsContext : FormContext<AllianceSettingsContext.State>
    {
        /// <summary>
        /// The form's state. Initialize fails CheckEmptyState without it.
        /// </summary>
        public class State
        {
            /// <summary>
            /// The alliance the form was opened for. Refresh closes the form once the user's
            /// alliance id no longer matches it.
            /// </summary>
            public long AllianceId;
        }

        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty ExtendedDescription = new StringProperty();
        public readonly IntProperty RequiredMemberLevel = new IntProperty();
        public readonly BoolProperty NewMembersEnabled = new BoolProperty();
        public readonly ContextList<LanguageListItemContext> Languages = new ContextList<LanguageListItemContext>();
        public readonly StringProperty AllianceName = new StringProperty();
        public readonly StringProperty ShortName = new StringProperty();
        public readonly StringProperty RenamePrice = new StringProperty();
        public readonly IntProperty MembersLimit = new IntProperty();
        public readonly IntProperty NextMembersLimit = new IntProperty();
        public readonly StringProperty ExtensionPrice = new StringProperty();
        public readonly BoolProperty CanExtend = new BoolProperty();

        /// <summary>
        /// The language being edited. Initialize loads it from the alliance and clicks change it.
        /// Both the save and the new-members toggle send it, so a pick that was never saved still
        /// goes out with a toggle.
        /// </summary>
        private Language _language;
        /// <summary>
        /// Filled by each Refresh and read by OnExtend. It is null when no larger limit is offered.
        /// </summary>
        private AllianceExtension _nextExtension;

        protected override void Initialize(UserReadGuard user)
        {
            CheckEmptyState();
            TitleText.SetLocalizedValue("forms-allianceSettingsForm-formTitle");

            // The editable fields start from the alliance's current values each time the form opens.
            Description.Set(user.Alliance.Appearance.Description);
            ExtendedDescription.Set(user.Alliance.Appearance.ExtendedDescription);
            // A null required level shows the static minimum member level instead.
            RequiredMemberLevel.Set(user.Alliance.Membership.RequiredMemberLevel ?? StaticData.Current.AllianceData.MinimumMemberLevel);
            AllianceName.Set(user.Alliance.Name);
            ShortName.Set(user.Alliance.ShortName);
            _language = user.Alliance.Membership.Language;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Alliance.OnChanged);
            Subscriber.Enable(user.Alliance.Membership.MembersChanged);
        }

        /// <summary>
        /// Runs after Initialize and again on each alliance or membership change, so losing
        /// leadership or leaving closes the form at the next change.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            // Only the leader of this alliance keeps the form.
            if (!user.Alliance.HasAlliance || user.Alliance.Id != CurrentState.AllianceId || user.Alliance.UserRankId != AllianceMemberRankId.Leader)
            {
                Close();
                return;
            }

            NewMembersEnabled.Set(user.Alliance.Membership.NewMembersEnabled);
            // The list is rebuilt on every refresh, with the selection taken from _language, so a
            // pick survives refreshes that happen before saving.
            Languages.Set(AppModel.Settings.GetEnabledLanguages().Select(l => new LanguageListItemContext.State
            {
                Language = l,
                Selected = l == _language,
                OnItemClick = OnLanguageClick
            }));
            RenamePrice.Set(StaticData.Current.AllianceData.RenamingPrice.GoldMoney);

            // The next extension is the cheapest step above the current limit.
            var limit = user.Alliance.Membership.MembersLimit;
            MembersLimit.Set(limit);
            // Worked example: with offered limits 50, 60 and 70 and a current limit of 60, the
            // filter keeps 70. At a limit of 70 nothing is left, the result is null and CanExtend
            // turns false; NextMembersLimit and ExtensionPrice are then left untouched.
            _nextExtension = StaticData.Current.AllianceData.AllianceExtensions == null
                ? null
                : StaticData.Current.AllianceData.AllianceExtensions.Where(e => e.MembersLimit > limit).OrderBy(e => e.MembersLimit).FirstOrDefault();
            CanExtend.Set(_nextExtension != null);
            if (_nextExtension != null)
            {
                NextMembersLimit.Set(_nextExtension.MembersLimit);
                ExtensionPrice.Set(_nextExtension.Price.GoldMoney);
            }
        }

        /// <summary>
        /// Only local state changes here. Each item's highlight is set directly, without a refresh,
        /// and nothing is sent until save or toggle.
        /// </summary>
        private void OnLanguageClick(Language language)
        {
            _language = language;
            foreach (var item in Languages)
                item.ItemSelected.Set(item.LanguageValue == language);
        }

        /// <summary>
        /// Null text fields are sent as empty strings. The form closes only when the command
        /// succeeds.
        /// </summary>
        public void OnSave()
        {
            // The command sends the alliance's current new-members flag along with a description.
            new UpdateAllianceSettingsCmd(Description.Value ?? string.Empty, ExtendedDescription.Value ?? string.Empty,
                RequiredMemberLevel.Value, true, _language).IfOk(cmd => Close()).Execute();
        }

        /// <summary>
        /// Sends the opposite of the shown flag. MarkAsDirty on success makes Refresh show the flag
        /// the model now holds.
        /// </summary>
        public void OnNewMembersEnabledClick()
        {
            // Without descriptions the command sends the flag given here.
            new UpdateAllianceSettingsCmd(null, null, RequiredMemberLevel.Value, !NewMembersEnabled.Value, _language)
                .IfOk(cmd => MarkAsDirty()).Execute();
        }

        /// <summary>
        /// Names are trimmed before the profanity check and the command, so spaces at either end
        /// never reach the server. A rejected name opens a message box and no purchase starts.
        /// </summary>
        public void OnRename()
        {
            var name = (AllianceName.Value ?? string.Empty).Trim();
            var shortName = (ShortName.Value ?? string.Empty).Trim();
            if (!ProfanityManager.CheckAllianceName(name) || !ProfanityManager.CheckAllianceShortName(shortName))
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-createAlliance-wrongWords"),
                    DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                return;
            }

            // The rename command runs only from the purchase callback, with the trimmed names
            // captured at click time.
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
            {
                Price = StaticData.Current.AllianceData.RenamingPrice,
                OnOkCallback = () => new AllianceRenameCmd(CurrentState.AllianceId, name, shortName).IfOk(cmd => MarkAsDirty()).Execute()
            });
        }

        /// <summary>
        /// The extension is copied into a local, so a refresh between the confirmation and the
        /// callback cannot change which extension is bought.
        /// </summary>
        public void OnExtend()
        {
            var extension = _nextExtension;
            if (extension == null)
                return;

            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
            {
                Price = extension.Price,
                OnOkCallback = () => new AllianceExtendCmd(CurrentState.AllianceId, extension).IfOk(cmd => MarkAsDirty()).Execute()
            });
        }
    }
}
