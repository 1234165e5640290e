/*
 * Builds visibility settings from the JSON after the first colon of the "products_visible:"
 * sign-in parameter, with fields keyed by one-letter JSON names.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Login;
using Json;

namespace Assets.Core.Model.Common.Settings
{
  public class ProductsVisibleSettings
  {
    [Json.Json("t")] public List<int> DeviceTypes;
    [Json.Json("p")] public TimeSpan Period;
    [Json.Json("v")] public double Value;
    [Json.Json("c")] public int Count;

    /// <summary>
    /// Private, so instances come only from Create; the fallback instance gets an empty DeviceTypes
    /// list and zero Period, Value and Count.
    /// </summary>
    private ProductsVisibleSettings()
    {
      DeviceTypes = new List<int>();
    }

    public static ProductsVisibleSettings Create(SignInResultDto dto)
    {
      var parameter = dto.SignInParameters.Find(p => p != null && p.StartsWith("products_visible:"));

      if (parameter == null)
      {
        return new ProductsVisibleSettings();
      }

      var indexOfColon = parameter.IndexOf(':');

      var data = parameter.Substring(indexOfColon + 1);

      return JsonMain.FromJsonStr<ProductsVisibleSettings>(data, false);
    }
  }
}
