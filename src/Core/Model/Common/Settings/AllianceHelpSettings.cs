/*
 * Reads the alliance help switch and a user level from sign-in parameters. Parsing the level is
 * passed to FeatureSettings.GetValue with int.TryParse and a default of 0.
 */
using System;
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.Settings
{
	public class AllianceHelpSettings
	{
		public bool Enabled;
		public int ConslulateActivationUserLevel;

		public AllianceHelpSettings(SignInResultDto dto)
		{
			Enabled = dto.SignInParameters.Contains("alliance_help_enabled");
			ConslulateActivationUserLevel = FeatureSettings.GetValue<int>(dto, "alliance_help_conslulate_activation_userlevel:", Int32.TryParse, 0);
		}
	}
}
