/*
 * Alliance rank-permissions form. Refresh lists every rank except Invited and shows the apply
 * button only to the alliance leader. SaveChanges reads each row's permission toggles into one
 * flag mask per rank and sends all masks in a single command. On success it returns to the
 * previous form. SelectItem tracks which row is highlighted.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.RanksPermissions;

namespace Assets.Mobile.ViewModel.Nords.Forms
{
    public class NordsRanksPermissionsContext : FormContext
    {
        /// <summary>
        /// One row per listed rank, filled in Refresh and read back in SaveChanges.
        /// </summary>
        public readonly ContextList<RankPermissionsItemContext> PepmissionsItems = new ContextList<RankPermissionsItemContext>();
        public readonly IntProperty SelectedItem = new IntProperty(0);
        public readonly BoolProperty ShowApplyButton = new BoolProperty();
        public readonly BoolProperty ShowTooltipCollider = new BoolProperty();

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-ranksPermissions-formTtile");
        }

        protected override void Refresh(UserReadGuard user)
        {
            // The apply button appears only for the Leader rank, never for a null rank.
            ShowApplyButton.Set(user.Alliance.UserRankId == AllianceMemberRankId.Leader && user.Alliance.UserRankId != null);
            PepmissionsItems.Set(user, GetItems());
        }

        private IEnumerable<RankPermissionsItemContext.Params> GetItems()
        {
            // Enum.GetValues returns the ranks sorted by their underlying values, so the rows
            // follow that order, and each row starts with its permissions hidden.
            foreach (AllianceMemberRankId rank in Enum.GetValues(typeof (AllianceMemberRankId)))
            {
                if (rank != AllianceMemberRankId.Invited)
                {
                    var p = new RankPermissionsItemContext.Params();
                    p.RankId = rank;
                    p.ShowPermissions = false;

                    yield return p;
                }
            }
        }

        public void SaveChanges()
        {
            var setValues = new Dictionary<int, int>();
            foreach (var permissionsItem in PepmissionsItems)
            {
                // Starts at None and ORs in every checked flag, so a row with only Diplomatic and
                // Statistics checked yields Diplomatic | Statistics.
                var permissionValue = AlliancePermissionType.None;
                if (permissionsItem.GetPermission(AlliancePermissionType.Diplomatic))
                {
                    permissionValue |= AlliancePermissionType.Diplomatic;
                }
                if (permissionsItem.GetPermission(AlliancePermissionType.Statistics))
                {
                    permissionValue |= AlliancePermissionType.Statistics;
                }
                if (permissionsItem.GetPermission(AlliancePermissionType.Antigen))
                {
                    permissionValue |= AlliancePermissionType.Antigen;
                }
                if (permissionsItem.GetPermission(AlliancePermissionType.AllianceBoard))
                {
                    permissionValue |= AlliancePermissionType.AllianceBoard;
                }
                if (permissionsItem.GetPermission(AlliancePermissionType.ChatModerator))
                {
                    permissionValue |= AlliancePermissionType.ChatModerator;
                }
                if (permissionsItem.GetPermission(AlliancePermissionType.AllianceCity))
                {
                    permissionValue |= AlliancePermissionType.AllianceCity;
                }
                // The map is keyed by the rank's int value and holds the mask as an int, which is
                // how the command receives it.
                setValues.Add((int)permissionsItem.RankId, (int)permissionValue);
            }

            var cmd = new SaveAlliancePermissionsCmd(setValues);
            // The form is left only when the save succeeds; if it fails, the form stays open with
            // the user's edits.
            cmd.IfOk(rncmd => { AppViewModel.Forms.OpenPrevious(); }).Execute();
        }

        public void SelectItem(int index)
        {
            // The tooltip collider is shown for every row except the first, at index 0.
            ShowTooltipCollider.Set(index != 0);
            SelectedItem.Set(index);
        }
    }
}
