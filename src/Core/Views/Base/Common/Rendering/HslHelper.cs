namespace Assets.Core.Views.Base.Common.Rendering
{
    /// <summary>
    /// Converts the HSL shift a material takes (hue 0..1, saturation and lightness -1..1) to the
    /// wide units shown to designers (hue 0..360, saturation and lightness -100..100) and back.
    /// </summary>
    public static class HslHelper
    {
        public static float HueTo360(float hue)
        {
            return hue * 360f;
        }

        public static float HueFrom360(float hue360)
        {
            return hue360 / 360f;
        }

        public static float SaturationOrLightnessTo100(float value)
        {
            return value * 100f;
        }

        public static float SaturationOrLightnessFrom100(float value100)
        {
            return value100 / 100f;
        }
    }
}
