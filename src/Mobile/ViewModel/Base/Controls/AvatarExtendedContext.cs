/*
 * Holds one avatar sub-context per kind of thing an avatar can show, plus an AvatarType property
 * that says which one is current. Each Set overload fills the matching sub-context and then
 * records its AvatarTypes value. A view can switch on AvatarType and bind to that sub-context.
 * Sub-contexts that a call does not choose keep whatever they held from earlier calls.
 */
namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class AvatarExtendedContext : Assets.Core.ViewModel.Common.Contextes.SimpleContext
    {
        /// <summary>
        /// Holds, as an int, the AvatarTypes value of the sub-context filled by the last Set call.
        /// </summary>
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.IntProperty AvatarType = new Assets.Core.ViewModel.Common.Contextes.Core.IntProperty();
        public readonly AvatarContext UserAvatarContext = new AvatarContext();
        public readonly LocationAvatarContext RaidLocationAvatarContext = new LocationAvatarContext();
        /// <summary>
        /// Mine notes are shown here, separately from RaidLocationAvatarContext, although both
        /// fields use the same context type.
        /// </summary>
        public readonly LocationAvatarContext MineLocationAvatarContext = new LocationAvatarContext();
        public readonly TowerAvatarContext TowerAvatarContext = new TowerAvatarContext();
        public readonly AllianceCityAvatarContext AllianceCityAvatarContext = new AllianceCityAvatarContext();
        public readonly TechnologyAvatarContext TechnologyAvatarContext = new TechnologyAvatarContext();
        public AvatarExtendedContext()
        {
        }
        public void Set(Assets.Core.Model.Gameplay.Users.Notes.UserNote userNote)
        {
            this.UserAvatarContext.Set(userNote);
            this.AvatarType.Set(((int)Assets.Mobile.ViewModel.Base.Controls.AvatarExtendedContext.AvatarTypes.UserAvatar));
        }
        /// <summary>
        /// Flags are checked in order: a mine (dynamic or not) wins over a city, and a note that is
        /// neither is shown as a tower. A null note changes nothing, so AvatarType keeps its
        /// previous value.
        /// </summary>
        public void Set(Assets.Core.Model.Gameplay.Locations.Notes.LocationNote locationNote)
        {
            if (locationNote == null) {
                return;
            }
            if (locationNote.IsMine) {
                this.MineLocationAvatarContext.Set(locationNote);
                this.AvatarType.Set(locationNote.IsDynamicMine ? ((int)Assets.Mobile.ViewModel.Base.Controls.AvatarExtendedContext.AvatarTypes.DynamicMine) : ((int)Assets.Mobile.ViewModel.Base.Controls.AvatarExtendedContext.AvatarTypes.MineLocation));
                return;
            }
            if (locationNote.IsCity) {
                this.AllianceCityAvatarContext.Set(locationNote);
                this.AvatarType.Set(((int)Assets.Mobile.ViewModel.Base.Controls.AvatarExtendedContext.AvatarTypes.AllianceCity));
                return;
            }
            this.TowerAvatarContext.Set(locationNote);
            this.AvatarType.Set(((int)Assets.Mobile.ViewModel.Base.Controls.AvatarExtendedContext.AvatarTypes.TowerLocation));
        }
        public void Set(Assets.Core.Model.Gameplay.Raids.Data.RaidLocation raidLocation)
        {
            this.RaidLocationAvatarContext.Set(raidLocation);
            this.AvatarType.Set(((int)Assets.Mobile.ViewModel.Base.Controls.AvatarExtendedContext.AvatarTypes.RaidLocation));
        }
        /// <summary>
        /// Unlike the other setters, this one records the type before it fills the sub-context.
        /// </summary>
        public void SetTechnology(int techId, int techLevel)
        {
            this.AvatarType.Set(((int)Assets.Mobile.ViewModel.Base.Controls.AvatarExtendedContext.AvatarTypes.Technology));
            this.TechnologyAvatarContext.Set(techId, techLevel);
        }
        /// <summary>
        /// Reuses the user avatar slot, so AvatarType reads UserAvatar exactly as it does after Set
        /// with a user note.
        /// </summary>
        public void SetMorgana()
        {
            this.UserAvatarContext.SetMorgana();
            this.AvatarType.Set(((int)Assets.Mobile.ViewModel.Base.Controls.AvatarExtendedContext.AvatarTypes.UserAvatar));
        }
        /// <summary>
        /// Member order fixes the ints stored in AvatarType (UserAvatar 0 through Technology 6), so
        /// inserting or reordering members changes what stored values mean.
        /// </summary>
        public enum AvatarTypes
        {
            UserAvatar,
            RaidLocation,
            MineLocation,
            TowerLocation,
            DynamicMine,
            AllianceCity,
            Technology
        }
    }
}
