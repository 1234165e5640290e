/*
 * Scientific mail list view model, where a drop-down of filter keys chooses which scientific
 * reports are listed. OnEnabled restores the selection from the shared static ScientificType and
 * subscribes to selection changes. It also asks the server for the newest scientific messages and
 * marks the view dirty when that succeeds. Refresh maps the drop-down index back onto
 * ScientificType, publishes the index and rebuilds the reports. The filter key list is built once
 * and then reused from _filters.
 */
using System.Collections.Generic;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages;
using Assets.Core.Model.Gameplay.Messages.Commands;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Nords.Forms.Mail
{
    public class NordsScientificMailContext : ScientificMailContext
    {
        /// <summary>
        /// Cached filter localization keys, filled on the first FetchFilters call; their order must
        /// match the index cases in Refresh.
        /// </summary>
        private List<string> _filters;

        protected override void SetReports(UserReadGuard user)
        {
            var report = MailHelper.GetScientificMessagesList(user,
                ScientificMailContext.ScientificType,
                Localizer.Instance.Localize("controls-textColorCode-timeColor"));

            Reports.Set(report);
        }

        protected override void Initialize(UserReadGuard user)
        {
            DropDown.Set(FetchFilters(), 0, true, true);
        }

        protected override void OnEnabled()
        {
            // Restores the selection by using the shared ScientificType's int value as the index
            // into the filter list.
            DropDown.Set(FetchFilters(), (int)ScientificMailContext.ScientificType, true, true);
            DropDown.OnItemSelected += MarkAsDirty;

            var messagesCmd = new GetNewestMessagesCmd(new[] { AdviserTypeId.Scientific });
            // Only a successful fetch marks the context dirty, so the report list is rebuilt from
            // the updated messages.
            messagesCmd.IfOk(cmd => MarkAsDirty()).Execute();
        }

        protected override void Refresh(UserReadGuard user)
        {
            // An index outside 0 to 3 leaves ScientificType as it was. Index 3 exists only when
            // the teleports filter was added to the list.
            switch (DropDown.Index)
            {
                case 0:
                    ScientificMailContext.ScientificType = MailHelper.ScientificReportsTypes.All;
                    break;
                case 1:
                    ScientificMailContext.ScientificType = MailHelper.ScientificReportsTypes.Technologies;
                    break;
                case 2:
                    ScientificMailContext.ScientificType = MailHelper.ScientificReportsTypes.RaidLocations;
                    break;
                case 3:
                    ScientificMailContext.ScientificType = MailHelper.ScientificReportsTypes.Teleports;
                    break;
            }

            // The chosen index is published before the reports are rebuilt for the new type.
            DropDownIndex.Set(DropDown.Index);

            SetReports(user);
        }

        private SmartIEnumerable<string> FetchFilters()
        {
            if (_filters != null)
                return _filters;
            var filters = new List<string>();
            filters.Add("forms-mailForm-militaryFilter-all");
            filters.Add("forms-mailForm-scientificFilter-technologies");
            filters.Add("forms-mailForm-scientificFilter-raidLocations");
            this._filters = filters;
            // The flag is read only while the list is first built, because later calls return the
            // cached list.
            if (AppModel.Settings.Features.SectorTeleportation.Enabled)
            {
                _filters.Add("forms-mailForm-scientificFilter-teleports");
            }
            return new SmartIEnumerable<string>(_filters);
        }
    }
}
