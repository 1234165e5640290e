using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Level-up popup: the new level, the experience of the step into it and the gifts of every
    /// level gained. The state's Callback runs once the popup has closed.
    /// </summary>
    public class LevelUpContext : PopupContext<LevelUpContext.State>
    {
        public class State
        {
            public int OldLevel;
            public int NewLevel;
            public int Experience;
            public Action Callback;
        }

        public readonly IntProperty Level = new IntProperty();
        public readonly IntProperty Experience = new IntProperty();
        public readonly ContextList<TrophyItemRegularContext> Gifts = new ContextList<TrophyItemRegularContext>();

        protected int _newLevel;

        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Set()
        {
            _newLevel = CurrentState.NewLevel;
            Level.Set(_newLevel);
            Experience.Set(CurrentState.Experience);

            using (var user = AppModel.ReadUser())
            {
                SetWithUser(user);
            }
        }

        /// <summary>
        /// A jump of several levels shows the prizes of all of them, e.g. 4 to 6 gives levels 5
        /// and 6.
        /// </summary>
        protected virtual void SetWithUser(UserReadGuard user)
        {
            var prize = StaticData.Current.UserLevelData.GetPrize(CurrentState.OldLevel + 1, CurrentState.NewLevel);
            Gifts.Set(user, TrophiesHelper.GetTrophyItemContexts(user, prize));
        }

        public override void OnClosed()
        {
            if (CurrentState.Callback != null)
                CurrentState.Callback();
        }
    }
}
