/*
 * One row of the masteries screen for a single wisdom level. Set fills an item context per skill
 * id, the user level that unlocks the row, and first/last flags computed against the whole tree.
 * Refresh marks whether the user's wisdom level has reached this level and the next higher one,
 * and it resubscribes to wisdom changes.
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Wisdom.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo.Wisdom
{
    public class WisdomRowContext : RefreshableContext, ISettableContext<int>
    {
        private int _wisdomLevel;
        public readonly ContextList<WisdomItemContext> Masteries = new ContextList<WisdomItemContext>();
        public readonly IntProperty Level = new IntProperty();
        public readonly BoolProperty IsDeveloped = new BoolProperty();
        public readonly BoolProperty IsNextDeveloped = new BoolProperty();
        public readonly BoolProperty IsFirstIndex = new BoolProperty();
        public readonly BoolProperty IsLastIndex = new BoolProperty();

        public void Set(int wisdomLevel)
        {
            _wisdomLevel = wisdomLevel;
            var wisdomData = StaticData.Current.WisdomSkillsData;
            // Skills is used without a null check; UserWisdomContext only builds rows for levels
            // whose Skills is non-null.
            var skills = wisdomData.GetLevel(wisdomLevel).Skills;

            // Last means the highest key in the tree; first means the lowest key whose skills are
            // non-empty, so leading skill-less levels do not count.
            var isLastIndex = wisdomLevel >= wisdomData.WisdomSkillTree.Max(pair => pair.Key);
            var isFirstIndex = wisdomLevel <= wisdomData.WisdomSkillTree
                .Where(pair => pair.Value.Skills != null && pair.Value.Skills.Count > 0)
                .Min(pair => pair.Key);
            Masteries.Set(skills.Select(skill => skill.Id));

            Level.Set(wisdomData.GetUserLevel(wisdomLevel));
            IsFirstIndex.Set(isFirstIndex);
            IsLastIndex.Set(isLastIndex);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Wisdom.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            IsDeveloped.Set(user.Wisdom.Level >= _wisdomLevel);
            var higherLevels = StaticData.Current.WisdomSkillsData.WisdomSkillTree.Keys.Where(i => i > _wisdomLevel);
            // The IsLastIndex short-circuit keeps Min from running on an empty set of higher keys,
            // which would throw. Example: keys 10, 20, 30, row 20, wisdom level 30: true.
            IsNextDeveloped.Set(!IsLastIndex && user.Wisdom.Level >= higherLevels.Min());
        }
    }
}
