/*
 * User info screen set up with a military inventory and profile and no skills context, which
 * resets the character camera whenever the tab changes.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;

namespace Assets.Mobile.ViewModel.Military.Forms.UserInfo
{
    public class MilitaryUserInfoContext : UserInfoBaseContext
    {
        public MilitaryUserInfoContext() : base(new MilitaryCharacterInventoryContext())
        {
        }

        protected override IContext CreateProfileContext()
        {
            return new MilitaryUserProfileContext();
        }

        protected override IContext CreateSkillsContext()
        {
            // No skills context is built here.
            return null;
        }

        protected override void OnTabIndexChange()
        {
            // The base handling runs first, then the camera reset trigger fires.
            base.OnTabIndexChange();
            CharacterInventory.Character.ResetCameraTrigger.Set();
        }
    }
}
