/*
 * Reads pack feature flags and minute values from the sign-in parameter strings. The two flags
 * default to on and are turned off when a disabling parameter is present. Each number comes from
 * the first parameter that starts with the given name, taking the text after its first colon.
 */
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.Settings
{
	public class AggressivesPackSettings
	{
		public readonly bool Enabled;
		public readonly bool ShowInTotal;
		public readonly int AdditionalPaymentMinutes;
		public readonly int SignInDelayMinutes;

		public AggressivesPackSettings(SignInResultDto dto)
		{
			Enabled = !dto.SignInParameters.Contains("aggressive_packs_disabled");
			ShowInTotal = !dto.SignInParameters.Contains("show_in_total_disabled");
			AdditionalPaymentMinutes = ParseInt(dto, "additional_payment_minutes");
			SignInDelayMinutes = ParseInt(dto, "aggressive_packs_signin_delay_minutes");
		}

		private static int ParseInt(SignInResultDto dto, string name)
		{
			var value = GetValue(dto, name);
			if (value == null)
			{
				return 0;
			}

			int result;
			// A missing value, or one TryParse rejects, yields 0: "additional_payment_minutes:30"
			// gives 30, while "additional_payment_minutes:abc" gives 0.
			int.TryParse(value, out result);
			return result;
		}

		private static string GetValue(SignInResultDto dto, string name)
		{
			var value = dto.SignInParameters.Find(p => p != null && p.StartsWith(name));
			if (value == null)
			{
				return null;
			}

			var split = value.Split(':');
			if (split.Length <= 1)
			{
				return null;
			}
			return split[1];
		}
	}
}
