/*
 * Shows one alliance rank with a collapsible list of PermissionContext rows. Set fills the rank's
 * icon and localized name, decides whether the rows may be edited and builds one row per
 * permission type. GetPermission later reads the rows' toggled values back and falls back to the
 * saved permissions. OnItemClickHandler expands or collapses the list and reports the item's index
 * through CallbackHandler.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.AllianceStatistics;

namespace Assets.Mobile.ViewModel.Base.Forms.RanksPermissions
{
    public class RankPermissionsItemContext : SimpleContext, ISettableContext2<RankPermissionsItemContext.Params>
    {
        public System.Action<int> CallbackHandler;

        public ContextList<PermissionContext> Permissions = new ContextList<PermissionContext>();

        public readonly StringProperty SpriteName = new StringProperty();
        public readonly StringProperty Rank = new StringProperty();

        public readonly BoolProperty ShowPermissions = new BoolProperty();
        public readonly BoolProperty HasPermission = new BoolProperty();
        public readonly IntProperty RankId = new IntProperty();

        public int RankIndex { get; private set; }

        public class Params
        {
            public AlliancePermissionType[] PermissionsTypes;
            public System.Collections.Generic.Dictionary<int, string> RankNames;
            public AllianceMemberRankId RankId;
            public int Index;
            public bool ShowPermissions;
            public System.Action<int> CallbackHandler;
            public System.Action OnChangeCallback;
        }

        public void Set(UserReadGuard user, Params data)
        {
            RankId.Set((int)data.RankId);
            RankIndex = data.Index;
            // Both the sprite and the localization key come from RankSprites indexed by the rank
            // id; the key is "ranks-" plus the lowercased sprite name.
            SpriteName.Set(AllianceRankIconHelper.RankSprites[RankId.Value]);
            Rank.SetLocalizedValue(string.Format("ranks-{0}",
                                                 AllianceRankIconHelper.RankSprites[RankId]
                                                     .ToLower()));
            ShowPermissions.Set(data.ShowPermissions);
            CallbackHandler = data.CallbackHandler;
            // Rows are editable only for a user who leads an alliance, and never on the Leader
            // rank's own item.
            var isModifier = user.Alliance.HasAlliance && user.Alliance.UserRankId == AllianceMemberRankId.Leader;
            Permissions.Set(user,
                            data.PermissionsTypes.Select(type => new PermissionContext.State
                                {
                                    IsModifier = isModifier && RankId != (int)AllianceMemberRankId.Leader,
                                    Rank = (AllianceMemberRankId)RankId.Value,
                                    PermissionType = type,
                                    Name = GetPermissionName((int)type, data.RankNames),
                                    OnChange = data.OnChangeCallback
                                }));
            // Flags the final row, so PermissionsTypes needs at least one entry for this lookup by
            // Count - 1.
            Permissions.List[Permissions.Count - 1].IsLast.Set(true);
        }

        private string GetPermissionName(int type, System.Collections.Generic.IDictionary<int, string> rankNames)
        {
            string name;
            // The dictionary is looked up by the permission type's int value, and a missing entry
            // gives an empty name.
            return rankNames.TryGetValue(type, out name) ? name : string.Empty;
        }

        /// <summary>
        /// Returns the toggled value shown on screen, which may not be saved yet. A type not in the
        /// list gives the rank's saved value, so saving keeps it.
        /// </summary>
        public bool GetPermission(AlliancePermissionType type)
        {
            var permission = Permissions.List.FirstOrDefault(p => p.Type == type);
            if (permission != null)
                return permission.HasPermission;
            // The using block disposes the read guard once the saved value is returned.
            using (var user = AppModel.ReadUserOrUseCurrent())
                return user.Alliance.Permissions.HasPermission((AllianceMemberRankId)RankId.Value, type);
        }

        protected override void OnDisabled()
        {
            // Collapses the list whenever the item is disabled, so it reappears closed.
            ShowPermissions.Set(false);
        }

        public void OnItemClickHandler()
        {
            ShowPermissions.Set(!ShowPermissions);
            if (CallbackHandler != null)
            {
                // The owner receives the index passed in through Params, not the rank id.
                CallbackHandler(RankIndex);
            }
        }

        public void OnClick()
        {
            // Flips only this item's own HasPermission, which Set never assigns and the permission
            // rows do not read.
            HasPermission.Set(!HasPermission.Value);
        }
    }
}
