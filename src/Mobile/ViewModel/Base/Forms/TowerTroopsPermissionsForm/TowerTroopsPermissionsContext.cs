/*
 * Shows alliance members with a permission toggle for returning tower troops and saves the chosen
 * members, working in one of two modes picked by State.IsReturnAttackPermissions. Refresh reads
 * the member list and the permitted id collection for the current mode, builds one item per member
 * and sorts the items by Rank. OnSaveChanges gathers the ids of items whose HasPermission is true
 * and sends them through the command for the same mode, going back to the previous form on
 * success. The title, the data source and the save command all follow the same flag, so changing
 * one mode means keeping all three in step.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Members;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Forms.TowerTroopsPermissionsForm
{
    public class TowerTroopsPermissionsContext : FormContext<TowerTroopsPermissionsContext.State>
    {
        #region Fields

        public readonly Collection<MemberPermissionListItemContext> Members = new Collection<MemberPermissionListItemContext>();

        #endregion Fields

        #region Methods

        protected override void OnEnabled()
        {
            // When the flag is false the slot-return title is shown; when it is true the general
            // return title is shown.
            TitleText.SetLocalizedValue(!CurrentState.IsReturnAttackPermissions ? "forms-towerTroopsPermissionsForm-returnTroopsFromSlot-formTitle" : "forms-towerTroopsPermissionsForm-formTitle");
        }

        protected override void Refresh(UserReadGuard user)
        {
            var members = user.Alliance.Membership.Members;
            // The mode flag picks which stored id collection sets the initial toggles.
            var memberPermitted = !CurrentState.IsReturnAttackPermissions ? user.Alliance.Towers.MembersPermittedToReturnTowerTroopsFromSlots : user.Alliance.Towers.MembersPermittedToReturnTowerTroops;

            var resultMembers = SearchMembers(user, members, memberPermitted);
            Members.Set(resultMembers);
        }

        private IEnumerable<MemberPermissionListItemContext> SearchMembers(UserReadGuard user, IEnumerable<AllianceMember> members, ICollection<long> mpermitted)
        {
            // With no AllianceId the method returns null, and that null is handed straight to
            // Members.Set.
            if (!CurrentState.AllianceId.HasValue)
            {
                return null;
            }

            var result = members.Select(member =>
            {
                // A member starts as permitted only when the collection exists and contains its
                // UserId, so a null collection leaves every toggle off.
                var listitem = new MemberPermissionListItemContext().Set(user, member, CurrentState.AllianceId.Value, mpermitted != null && mpermitted.Contains(member.UserId));
                // Each item's OnChange is enabled through this form's Subscriber.
                Subscriber.Enable(listitem.OnChange);
                return listitem;
            })
                .ToList();
            // The sort is ascending by Rank, and List.Sort is not stable, so members with equal
            // rank may come out in any order.
            result.Sort((context, itemContext) => context.Rank.CompareTo(itemContext.Rank));
            return result;
        }

        public void OnSaveChanges()
        {
            if (CurrentState.IsReturnAttackPermissions)
            {
                // Only the ids of members currently toggled on are sent.
                new SetMembersPermittedToReturnTowerTroopsCmd(Members.Where<MemberPermissionListItemContext>(m => m.HasPermission).Select(m => m.MemberId).ToList())
                    .IfOk(cmd => AppViewModel.Forms.OpenPrevious())
                    .Execute();
            }
            else
            {
                new SetMembersPermittedToReturnTowerTroopsFromSlots(Members.Where<MemberPermissionListItemContext>(m => m.HasPermission).Select(m => m.MemberId).ToList())
                    .IfOk(cmd => AppViewModel.Forms.OpenPrevious())
                    .Execute();
            }
        }

        #endregion Methods

        #region Nested Types

        public class State
        {
            #region Fields

            public long? AllianceId;
            public bool IsReturnAttackPermissions;
            #endregion Fields
        }

        #endregion Nested Types
    }
}
