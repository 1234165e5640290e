/*
 * Lists the alliance members who can be granted tower-troop return rights, with two permission
 * flags per member, and saves both flag sets back through game commands. Refresh rebuilds the
 * Members list from the user's alliance data on each call, reading the two permitted-id
 * collections to preset each row. Saving runs two commands in sequence: the return permission list
 * first, then, once that command finishes, the from-slot list. Only after the second command
 * finishes does the app go back to the previous form.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Members;

namespace Assets.Mobile.ViewModel.Base.Forms.TowerTroopsPermissionsForm
{
    public class NordsTowerTroopsPermissionsContext : FormContext<TowerTroopsPermissionsContext.State>
    {
        /// <summary>
        /// Rows bound to the view; replaced as a whole on each Refresh and read back by both save
        /// steps.
        /// </summary>
        public readonly Collection<NordsMemberPermissionListItemContext> Members = new Collection<NordsMemberPermissionListItemContext>();

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.Set(Localizer.Instance.Localize("forms-towerTroopsPermissionsForm-formTitle"));
        }

        protected override void Refresh(UserReadGuard user)
        {
            Members.Set(SearchMembers(user));
        }

        private IEnumerable<NordsMemberPermissionListItemContext> SearchMembers(UserReadGuard user)
        {
            // Without an alliance id there is nothing to list, so null is passed straight to
            // Members.Set.
            if (!CurrentState.AllianceId.HasValue)
            {
                return null;
            }

            // Either collection may be null; each row then gets false for that flag instead of
            // throwing.
            var returnAttackPermission = user.Alliance.Towers.MembersPermittedToReturnTowerTroops;
            var fromSlotPermission = user.Alliance.Towers.MembersPermittedToReturnTowerTroopsFromSlots;
            var result =
                user.Alliance.Membership.Members.Where(m => !user.Alliance.CheckIsOneOfThreeLowRangs(m))
                    .Select(
                        member =>
                        {
                            var itemContext = new NordsMemberPermissionListItemContext();
                            itemContext.Set(user,
                                new AllianceMembersListItemContext.Params
                                {
                                    Member = member,
                                    AllianceId = CurrentState.AllianceId.Value,
                                    HasReturnAttackPermission = returnAttackPermission != null && returnAttackPermission.Contains(member.UserId),
                                    HasReturnFromSlotPermission = fromSlotPermission != null && fromSlotPermission.Contains(member.UserId)
                                });
                            return itemContext;
                        })
                    .ToList();
            // Orders rows by ascending numeric Rank; List.Sort is not stable, so rows of equal
            // rank may come out in any order.
            result.Sort((context, itemContext) => ((int)context.Rank).CompareTo((int)itemContext.Rank));
            return result;
        }

        public void OnSaveChanges()
        {
            // Sends the ids of every row whose PermissiontSet is true; for example, three checked
            // rows out of ten give a list of three ids.
            var command = new SetMembersPermittedToReturnTowerTroopsCmd(Members.Where<NordsMemberPermissionListItemContext>(m => (bool)m.PermissiontSet).Select(m => m.MemberId).ToList());
            command.IfFinished((IGameCmd cmd) =>
            {
                // Called inside the IfFinished callback, so the from-slot update is issued only
                // after the first command reports finished.
                SetPermissionsToReturnTowerTroopsFromSlots();
            }).Execute();
        }

        private void SetPermissionsToReturnTowerTroopsFromSlots()
        {
            // Uses the same selection rule as OnSaveChanges, but driven by
            // ReturnFromSlotPermissiontSet.
            var command = new SetMembersPermittedToReturnTowerTroopsFromSlots(Members.Where<NordsMemberPermissionListItemContext>(m => (bool)m.ReturnFromSlotPermissiontSet).Select(m => m.MemberId).ToList());
            command.IfFinished((IGameCmd cmd) =>
                          {
                            // Leaving the form waits for the last command to finish, so it closes
                            // only after both saves have run.
                            Assets.Core.ViewModel.AppViewModel.Forms.OpenPrevious();
                          }).Execute();
        }
    }
}
