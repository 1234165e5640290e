using Assets.Core.Model.Gameplay.Users.Notes;

namespace Assets.Core.ViewModel.Common.Contextes.States
{
    /// <summary>
    /// The social account to confirm. KnownSocialId is the account to keep connected, null when
    /// the player takes the other one.
    /// </summary>
    public class ConfirmAccountPopupContextState
    {
        public AccountType Type;
        public string SocialUserId;
        public string KnownSocialId;
        public UserNote UserNote;
        public bool AllowShowProfile;
    }
}
