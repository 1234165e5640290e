/*
 * Enables rating from a "min_rate_level:N" sign-in parameter and stores N as RateLevel.
 */
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.Settings
{
  public class RateSettings
  {
    public bool Enabled;
    public int RateLevel;

    public RateSettings(SignInResultDto dto)
    {
      Enabled = false;

      var parameter = dto.SignInParameters.Find(p => p != null && p.StartsWith("min_rate_level"));
      if (parameter == null)
      {
        return;
      }

      Enabled = true;

      var valueStr = parameter.Split(':');
      // With no colon, Enabled stays true and RateLevel stays 0; a non-numeric value disables
      // rating and leaves RateLevel 0.
      if (valueStr.Length > 1 && !System.Int32.TryParse(valueStr[1], out RateLevel))
      {
        Enabled = false;
      }
    }
  }
}
