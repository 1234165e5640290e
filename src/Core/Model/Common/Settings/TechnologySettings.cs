/*
 * Sets two flags, each true only when the sign-in parameters contain its exact entry. One disables
 * research acceleration, and the other enables a double technology queue.
 */
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.Settings
{
  public class TechnologySettings
  {
    public readonly bool TechnologyResearchAccelerationDisabled;
    public readonly bool TechnologyDoubleQueueEnabled;

    public TechnologySettings(SignInResultDto dto)
    {
      TechnologyResearchAccelerationDisabled = dto.SignInParameters.Contains("research_technology_acceleration_disabled");
      TechnologyDoubleQueueEnabled = dto.SignInParameters.Contains("technology_double_queue_enabled");
    }
  }
}
