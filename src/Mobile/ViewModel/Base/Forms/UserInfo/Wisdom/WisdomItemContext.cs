/*
 * One mastery cell in a wisdom row. Set stores the skill type id and refreshes from a user read.
 * Refresh derives the research state, the bonus lines and whether the cell waits for a choice, and
 * it resubscribes to wisdom changes. OnClick dispatches on the stored state: locked or
 * not-researched cells open the wisdom popup, researched cells try activation after the
 * prerequisite check, and active cells do nothing.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Wisdom.Commands;
using Assets.Core.Model.Gameplay.Wisdom.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo.Wisdom
{
    public class WisdomItemContext : RefreshableContext, ISettableContext<int>
    {
        public readonly ContextList<WisdomBonusContext> Bonuses = new ContextList<WisdomBonusContext>();
        public readonly IntProperty TypeId = new IntProperty();
        /// <summary>
        /// Holds a WisdomHelper.ResearchState cast to int; OnClick casts it back.
        /// </summary>
        public readonly IntProperty State = new IntProperty();
        public readonly BoolProperty WaitingForSelected = new BoolProperty();

        public void Set(int typeId)
        {
            TypeId.Set(typeId);
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                Refresh(user);
            }
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Wisdom.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            var state = WisdomHelper.GetWisdomState(user, TypeId.Value);
            var skill = StaticData.Current.WisdomSkillsData.GetSkill(TypeId.Value);
            var lastLevel = WisdomHelper.GetLastActiveWisdomLevel(user);
            var lvl = StaticData.Current.WisdomSkillsData.GetSkillLevel(TypeId.Value);
            State.Set((int)state);
            // Bonus lines are marked active only when this skill itself is Active, not merely
            // researched.
            Bonuses.Set(skill.ProvidedBonuses.Select(info => new WisdomBonusContext.State(info, state == WisdomHelper.ResearchState.Active)));
            // True for NotResearched, or for Researched when the skill's level is above the last
            // active level. Example: last active 20, skill at 30, wisdom level 30: Researched and
            // waiting.
            WaitingForSelected.Set(state == WisdomHelper.ResearchState.NotResearched || (state == WisdomHelper.ResearchState.Researched && lastLevel < lvl));
        }

        private void TryActivate()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                // The read guard is disposed before the command executes, because the command runs
                // outside the using block.
                if (!CheckIfPreviousActive(user))
                    return;
            }

            var activationCmd = new ActivateWisdomSkillCmd(TypeId.Value);
            // The command runs only after the prerequisite check passes.
            activationCmd.Execute();
        }

        private bool CheckIfPreviousActive(UserReadGuard user)
        {
            // No earlier level needs activating, so activation may proceed. Otherwise a red
            // message box is shown and activation stops.
            if (!WisdomHelper.GetIfPrevWisdomNeeded(user, TypeId.Value))
                return true;

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-masteries-activatePreviousMasteries"), DialogResult.Ok
                , buttonColor:Assets.Core.ViewModel.Common.Navigation.ButtonColor.Red);
            return false;
        }

        private void OpenPopup()
        {
            var wisdomData = StaticData.Current.WisdomSkillsData;
            var level = wisdomData.GetSkillLevel(TypeId.Value);
            var wisdomLevel = wisdomData.GetLevel(level);
            // No popup opens when the skill's level has no data.
            if (wisdomLevel == null)
                return;

            AppViewModel.Popups.Open(PopupType.WisdomPopup, new WisdomPopupContext.State(TypeId.Value));
        }

        public void OnClick()
        {
            var state = (WisdomHelper.ResearchState) State.Value;
            switch (state)
            {
                case WisdomHelper.ResearchState.Locked:
                case WisdomHelper.ResearchState.NotResearched:
                    OpenPopup();
                    break;
                case WisdomHelper.ResearchState.Researched:
                    TryActivate();
                    break;
                case WisdomHelper.ResearchState.Active:
                    break;
                default:
                    // Any int in State outside the four ResearchState values throws here.
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
