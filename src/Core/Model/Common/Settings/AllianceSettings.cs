/*
 * Turns two sign-in parameters into alliance feature flags; each flag is true only when its exact
 * string is in the list.
 */
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.Settings
{
	public class AllianceSettings
	{
		public bool InfluenceEnabled;
		public bool AcademyInviteEnabled;

		public AllianceSettings(SignInResultDto dto)
		{
			InfluenceEnabled = dto.SignInParameters.Contains("influence_enabled");
			AcademyInviteEnabled = dto.SignInParameters.Contains("academy_invite_enabled");
		}
	}
}
