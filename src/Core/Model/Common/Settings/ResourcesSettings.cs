/*
 * Each flag is true only when the sign-in parameters contain its exact entry: "bioreactor_enabled"
 * or "resources_incoming_limit_disabled".
 */
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.Settings
{
  public sealed class ResourcesSettings
  {
    public readonly bool BiochipsEnabled;
    public readonly bool IncomingLimitDisabled;

    public ResourcesSettings(SignInResultDto dto)
    {
      BiochipsEnabled = dto.SignInParameters.Contains("bioreactor_enabled");
      IncomingLimitDisabled = dto.SignInParameters.Contains("resources_incoming_limit_disabled");
    }
  }
}
