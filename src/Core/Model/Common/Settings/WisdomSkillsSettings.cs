/*
 * Enables wisdom skills when the sign-in parameter list holds the exact entry "wisdom_skills".
 * Enabled is fixed at construction.
 */
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.Settings
{
    public class WisdomSkillsSettings
    {
        public readonly bool Enabled;

        public WisdomSkillsSettings(SignInResultDto dto)
        {
            Enabled = dto.SignInParameters.Contains("wisdom_skills");
        }
    }
}
