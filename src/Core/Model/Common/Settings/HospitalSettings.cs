using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.Settings
{
    public class HospitalSettings
    {
        #region Constructors

        /// <summary>
        /// Flags need an exact entry, while the numeric values use prefix matching via GetValue. A
        /// missing or unparsable number becomes 0 or 0.0, not a tuned default, so the hospital
        /// logic must cope with zeros.
        /// </summary>
        public HospitalSettings(SignInResultDto dto)
        {
            Enabled = dto.SignInParameters.Contains("hospital_enabled");
            HealingEnabled = dto.SignInParameters.Contains("hospital_healing_enabled");

            // A flag like the two above, even though it sits among the valued settings.
            MoveFreeToPaidOnLossesExpire = dto.SignInParameters.Contains("hospital_moveFreeToPaidOnLossesExpire");
            HealingTimePercents = FeatureSettings.GetValue(dto, "hospital_HealingTimePercents:", (string input, out double output) => { return double.TryParse(input, out output); });
            HealingTimePercentsInfantry = FeatureSettings.GetValue(dto, "hospital_HealingTimePercentsInfantry", (string input, out double output) => { return double.TryParse(input, out output); });
            HealingPricePercents = FeatureSettings.GetValue(dto, "hospital_HealingPricePercents", (string input, out double output) => { return double.TryParse(input, out output); });
            HealingInstantPricePercents = FeatureSettings.GetValue(dto, "hospital_HealingInstantPricePercents", (string input, out double output) => { return double.TryParse(input, out output); });
            MaxHealingQueueSize = FeatureSettings.GetValue(dto, "hospital_MaxHealingQueueSize", (string input, out int output) => { return int.TryParse(input, out output); });
            MassacreLossesMainPercents = FeatureSettings.GetValue(dto, "hospital_MassacreLossesMainPercents", (string input, out double output) => { return double.TryParse(input, out output); });
        }

        #endregion

        #region Read-only fields

        public readonly bool Enabled;
        public readonly bool HealingEnabled;
        public readonly bool MoveFreeToPaidOnLossesExpire;
        public readonly double HealingTimePercents;
        public readonly double HealingTimePercentsInfantry;
        public readonly double HealingPricePercents;
        public readonly double HealingInstantPricePercents;
        public readonly int MaxHealingQueueSize;
        public readonly double MassacreLossesMainPercents;

        #endregion
    }
}
