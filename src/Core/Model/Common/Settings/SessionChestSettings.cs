/*
 * Enables the session chest on the exact "session_chest_enabled" sign-in entry. It reads the
 * required user level through FeatureSettings.GetValue, with 0 passed as the default.
 */
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.Settings
{
  public class SessionChestSettings
  {
    public readonly bool Enabled;
    public readonly int RequiredUserLevel;

    public SessionChestSettings(SignInResultDto dto)
    {
      Enabled = dto.SignInParameters.Contains("session_chest_enabled");

      RequiredUserLevel = FeatureSettings.GetValue(dto, "session_chest_required_level:", int.TryParse, 0);
    }
  }
}
