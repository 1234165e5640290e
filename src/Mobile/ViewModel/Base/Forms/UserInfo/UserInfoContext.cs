/*
 * Concrete user info form that gives the profile tab a user profile context and the skills tab no
 * context.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo {
  public class UserInfoContext : UserInfoBaseContext {
    public UserInfoContext() {
    }

    protected override IContext CreateProfileContext() {
      return new UserProfileContext();
    }

    protected override IContext CreateSkillsContext() {
      return null;
    }
  }
}
