/*
 * Builds the masteries screen as a list of row contexts, one per wisdom-tree level whose Skills
 * collection is non-null. It also publishes a scroll index pointing at the user's last active
 * level, plus a trigger fired after each scroll change. It re-subscribes to the user's wisdom
 * changes. Reset scrolls to -1.
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo.Wisdom
{
    public class UserWisdomContext : RefreshableContext
    {
        public readonly ContextList<WisdomRowContext> Masteries = new ContextList<WisdomRowContext>();
        public readonly IntProperty ScrollIndex = new IntProperty();
        public readonly TriggerProperty ResetVloc = new TriggerProperty();

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Wisdom.OnChanged);
        }

        protected override void Initialize(UserReadGuard user)
        {
            FillMasteries();
            SetScrollIndex(user);
        }

        protected void SetScrollIndex(UserReadGuard user)
        {
            // The helper subtracts the levels before the first one with skills, so the index
            // counts rows in Masteries rather than raw tree keys.
            ScrollIndex.Set(WisdomHelper.GetUserWisdomLevelIndex(user));
            // Fired after every ScrollIndex write, here and in Reset.
            ResetVloc.Set();
        }

        private void FillMasteries()
        {
            var wisdomData = Core.Model.Gameplay.Static.StaticData.Current.WisdomSkillsData;
            // Levels whose Skills is null get no row; the remaining keys are passed in the tree's
            // key order.
            Masteries.Set(wisdomData.WisdomSkillTree.Keys.Where(i => wisdomData.GetLevel(i).Skills != null));
        }

        public void Reset()
        {
            // -1 is below any row index in Masteries.
            ScrollIndex.Set(-1);
            ResetVloc.Set();
        }
    }
}
