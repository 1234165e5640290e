/*
 * Reads the first sign-in parameter beginning with "local_storage" as "name:factor;minutes", so
 * "local_storage:1.5;30" gives factor 1.5 and a 30-minute interval.
 */
using System;
using System.Globalization;
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.Settings
{
  public class LocalStorageSettings
  {
    public bool Enabled;
    public double LocalStorageFactor;
    public double MinimumCollectionIntervalMinutes;

    public LocalStorageSettings(SignInResultDto dto)
    {
      Enabled = false;

      var parameter = dto.SignInParameters.Find(p => p != null && p.StartsWith("local_storage"));
      if (parameter == null)
      {
        return;
      }

      // A missing part or a bad number throws out of the constructor; Enabled becomes true only
      // after both numbers parse.
      var values = parameter.Split(':')[1].Split(';');

      LocalStorageFactor = float.Parse(values[0], CultureInfo.InvariantCulture);
      MinimumCollectionIntervalMinutes = int.Parse(values[1], CultureInfo.InvariantCulture);

      Enabled = true;
    }
  }
}
