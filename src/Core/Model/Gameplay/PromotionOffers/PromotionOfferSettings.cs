/*
 * Builds promotion offer settings from the sign-in response, reading the flag, content URL and
 * trigger delay from its parameters.
 */
using System;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Gameplay.PromotionOffers
{
    public class PromotionOfferSettings
    {
        public bool Enabled;
        public string ContentUrl;
        public double TriggerSignInDelayMinutes;

        public static PromotionOfferSettings Create(SignInResultDto dto)
        {
            var result = new PromotionOfferSettings();
            // The feature counts as enabled when the flag name is present in the sign-in
            // parameters; no value is read for it.
            result.Enabled = dto.SignInParameters.Contains("promotion_offers_enabled");
            result.ContentUrl = FeatureSettings.GetValue(dto, "promotion_content_url");
            // The delay is parsed through double.TryParse via FeatureSettings.GetValue.
            result.TriggerSignInDelayMinutes = FeatureSettings.GetValue<double>(dto, "trigger_signin_delay_minutes:", double.TryParse);
            return result;
        }
    }
}
