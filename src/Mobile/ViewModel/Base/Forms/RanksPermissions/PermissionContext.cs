/*
 * Represents one alliance permission row for a rank. Set copies the row's settings from a State
 * and reads whether the rank currently holds the permission. OnClick flips that flag on screen
 * when the row is editable and then calls the owner's OnChange.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.RanksPermissions
{
    public class PermissionContext : SimpleContext, ISettableContext2<PermissionContext.State>
    {
        private System.Action _onChange;
    
        public readonly BoolProperty HasPermission = new BoolProperty();
        public readonly BoolProperty IsLast = new BoolProperty();
        public readonly BoolProperty IsModifier = new BoolProperty();
    
        public readonly StringProperty PermissionName = new StringProperty();
    
        public AlliancePermissionType Type { get; private set; }
    
        public void Set(UserReadGuard user, State state)
        {
            // A null state leaves every property and the stored callback as they were.
            if (state == null) return;
            IsModifier.Set(state.IsModifier);
            Type = state.PermissionType;
            // The initial flag comes from the user's saved alliance permissions for the given
            // rank.
            HasPermission.Set(user.Alliance.Permissions.HasPermission(state.Rank, state.PermissionType));
            PermissionName.SetLocalizedValue(state.Name);
            _onChange = state.OnChange;
        }
    
        public void OnClick()
        {
            if (IsModifier)
            {
                // Only the displayed flag changes here; nothing is written to the user's alliance
                // data by this method.
                HasPermission.Set(!HasPermission.Value);
                if (_onChange != null)
                {
                    _onChange();
                }
            }
        }
        
        public class State
        {
            public AlliancePermissionType PermissionType;
            public AllianceMemberRankId Rank;
            public bool IsModifier;
            public string Name;
            public System.Action OnChange;
        }
    }
}
