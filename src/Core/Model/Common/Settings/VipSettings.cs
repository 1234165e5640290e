/*
 * Holds the VIP feature switch and its level requirement, both read once from the sign-in
 * parameters, and answers whether VIP applies to a given user.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.Settings
{
    public class VipSettings
    {
        public readonly bool Enabled;
        public readonly int RequiredUserLevel;

        public VipSettings(SignInResultDto dto)
        {
            Enabled = dto.SignInParameters.Contains("vip");
            // Passes 0 as the fallback value to FeatureSettings.GetValue.
            RequiredUserLevel = FeatureSettings.GetValue(dto, "vip_user_required_level:", int.TryParse, 0);
        }

        public bool IsEnabled(UserReadGuard user)
        {
            // Both the server-side switch and VIP data on the user are required.
            return Enabled && user.Vip.HasData;
        }
    }
}
