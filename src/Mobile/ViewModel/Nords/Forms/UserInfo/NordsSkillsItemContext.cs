using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Skills;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Obelisk;
using System.Globalization;

namespace Assets.Mobile.ViewModel.Nords.Forms.UserInfo
{
    public class NordsSkillsItemContext : SkillsItemContext
    {
        public readonly BoolProperty IsActive = new BoolProperty();

        /// <summary>
        /// A developed skill always counts as available, whatever the base rules say.
        /// </summary>
        protected override bool IsSkillAvailable(UserReadGuard user, Skill skill)
        {
            return IsDeveloped || base.IsSkillAvailable(user, skill);
        }

        protected override string GetLevelString(params int[] values)
        {
            // Only the first value is shown, formatted culture-independently: 3 displays as "3".
            return values[0].ToString(CultureInfo.InvariantCulture);
        }
    }
}
