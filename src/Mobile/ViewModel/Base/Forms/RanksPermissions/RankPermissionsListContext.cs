/*
 * Drives the alliance rank-permissions form. It builds one row per member rank except Invited, and
 * hands every row the same permission types and key table. Refresh rebuilds the rows and shows the
 * apply button only for the leader. Expanding a row calls RefreshPermissionsList, which collapses
 * the other rows and scrolls to that one. SaveChanges folds each row's permission flags into one
 * bitmask per rank and sends them in a save command. On success it runs the callback, which by
 * default returns to the previous form.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Network;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Base.Forms.RanksPermissions
{
    public class RankPermissionsListContext : FormContext
    {
        public readonly ContextList<RankPermissionsItemContext> PermissionsItems =
            new ContextList<RankPermissionsItemContext>();

        public readonly BoolProperty ShowApplyButton = new BoolProperty();
        public readonly IntProperty ScrollToIndex = new IntProperty();

        /// <summary>
        /// Maps each permission type, as int, to the localization key for its row label. It also
        /// holds AttackHelpRequests, which the default PermissionsTypes leaves out, so a subclass
        /// that overrides PermissionsTypes can show it with a label.
        /// </summary>
        public readonly Dictionary<int, string> DictionaryPermissionTypes = new Dictionary<int, string>
                                                                            {
                                                                                { (int)AlliancePermissionType.AllianceCity, "forms-rankPermissionsListForm-permmissionTypeItem-ImprovementClanCity" },
                                                                                { (int)AlliancePermissionType.Antigen, "forms-rankPermissionsListForm-permmissionTypeItem-CanUseAntigen" },
                                                                                { (int)AlliancePermissionType.ChatModerator, "forms-rankPermissionsListForm-permmissionTypeItem-CanModerateChat"},
                                                                                { (int)AlliancePermissionType.Statistics, "forms-rankPermissionsListForm-permmissionTypeItem-CanSeeStatisctics" },
                                                                                { (int)AlliancePermissionType.AttackHelpRequests, "forms-rankPermissionsListForm-permmissionTypeItem-AttackHelpRequests" },
                                                                            };

        /// <summary>
        /// These are the permission types passed to every row. A new array is built on each read,
        /// so rows never share one instance.
        /// </summary>
        protected virtual AlliancePermissionType[] PermissionsTypes
        {
            get
            {
                return  new []
                        {
                            AlliancePermissionType.Statistics,
                            AlliancePermissionType.Antigen,
                            AlliancePermissionType.ChatModerator,
                            AlliancePermissionType.AllianceCity                    
                        };
            }
        }

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-ranksPermissions-formTtile");
        }

        protected override void Refresh(UserReadGuard user)
        {
            // True only when the user's rank equals Leader; a null rank compares unequal to Leader
            // and so also gives false.
            ShowApplyButton.Set(user.Alliance.UserRankId == AllianceMemberRankId.Leader &&
                                user.Alliance.UserRankId.HasValue);
            // Rows are rebuilt from GetItems on every refresh, so any expanded state from before
            // is dropped.
            PermissionsItems.Set(user, GetItems());
        }

        protected override void OnDisabled()
        {
            // Resets the scroll target so the next time the form opens it starts at the top
            // instead of at the last expanded row.
            ScrollToIndex.Set(0);
        }

        private IEnumerable<RankPermissionsItemContext.Params> GetItems()
        {
            var index = 0;
            // Enum.GetValues returns the ranks sorted by their numeric value. Index counts only
            // the yielded ranks, so it stays gapless after Invited is skipped.
            // RefreshPermissionsList treats its id as a list position, so this keeps the two
            // aligned while rows are stored in yield order.
            foreach (AllianceMemberRankId rank in Enum.GetValues(typeof (AllianceMemberRankId)))
            {
                if (rank != AllianceMemberRankId.Invited)
                {
                    yield return new RankPermissionsItemContext.Params
                                 {
                                     RankId = rank,
                                     Index = index++,
                                     PermissionsTypes = PermissionsTypes,
                                     RankNames = DictionaryPermissionTypes,
                                     ShowPermissions = false,
                                     CallbackHandler = RefreshPermissionsList,
                                     OnChangeCallback = OnPermissionChange

                                 };
                }
            }
        }

        /// <summary>
        /// Empty hook passed to every row as its change callback; subclasses override it to react
        /// when a permission is toggled.
        /// </summary>
        protected virtual void OnPermissionChange()
        {
            return;
        }

        /// <summary>
        /// Collapses every row except the one at position id and leaves that row's state alone.
        /// Example: with 5 rows and id 2, rows 0, 1, 3 and 4 are set to false, then the view
        /// scrolls to 2.
        /// </summary>
        private void RefreshPermissionsList(int id)
        {
            for (var i = 0; i < PermissionsItems.List.Count; i++)
            {
                if (i == id)
                {
                    continue;
                }
                PermissionsItems.List[i].ShowPermissions.Set(false);
            }
            ScrollToIndex.Set(id);
        }

        public void SaveChanges(Action callback)
        {
            // Key is the rank id and value is the permission bitmask, both as int. Dictionary.Add
            // throws if two rows carry the same rank id.
            var ranksList = new Dictionary<int, int>();
            foreach (var rank in PermissionsItems)
            {
                var permissions = AlliancePermissionType.None;
                // Diplomatic and AllianceBoard have no row here; each item gives their saved value,
                // so the mask keeps them.
                if (rank.GetPermission(AlliancePermissionType.Diplomatic))
                {
                    permissions |= AlliancePermissionType.Diplomatic;
                }

                if (rank.GetPermission(AlliancePermissionType.Statistics))
                {
                    permissions |= AlliancePermissionType.Statistics;
                }

                if (rank.GetPermission(AlliancePermissionType.Antigen))
                {
                    permissions |= AlliancePermissionType.Antigen;
                }

                if (rank.GetPermission(AlliancePermissionType.AllianceBoard))
                {
                    permissions |= AlliancePermissionType.AllianceBoard;
                }

                if (rank.GetPermission(AlliancePermissionType.ChatModerator))
                {
                    permissions |= AlliancePermissionType.ChatModerator;
                }

                if (rank.GetPermission(AlliancePermissionType.AllianceCity))
                {
                    permissions |= AlliancePermissionType.AllianceCity;
                }

                if (rank.GetPermission(AlliancePermissionType.AttackHelpRequests))
                {
                    permissions |= AlliancePermissionType.AttackHelpRequests;
                }
                // Example: a row granting only Statistics and Antigen stores Statistics | Antigen
                // as an int. A row granting nothing stores the None value.
                ranksList.Add((int)rank.RankId, (int) permissions);
            }

            var cmd = new SaveAlliancePermissionsCmd(ranksList);
            // The callback runs only when the command reports success; a null callback is skipped,
            // so the save can be fired with no follow-up.
            cmd.IfOk(cmd1 =>
                      {
                        if(callback != null)
                            callback();
                      })
                .Execute();
        }

        public void SaveChanges()
        {
            // Default save for the apply button: on success the form navigates back to the
            // previously open form.
            SaveChanges(AppViewModel.Forms.OpenPrevious);
        }
    }
}
