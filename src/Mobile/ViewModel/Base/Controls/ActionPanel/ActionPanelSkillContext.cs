/*
 * Action-panel slot for the skill the user is currently researching, refreshed on skill changes.
 * The construction info, item reference, boost price and displayed icon and name are all read
 * straight from user.Skills.ResearchingSkill. Only the boost form state and the boost command use
 * the stored ItemRef.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
    public class ActionPanelSkillContext : ActionPanelBaseHeroContext<Core.Model.Gameplay.Skills.Skill>
    {
        public ActionPanelSkillContext()
        {

        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Skills.OnChanged);

            Subscriber.EnableOnNormalized();
        }

        public override ConstructionObjInfo GetConstructionInfo(UserReadGuard user)
        {
            var skill = user.Skills.ResearchingSkill;

            // Null when no skill is being researched.
            return skill == null ? null : skill.ConstructionInfo;
        }

        protected override UserRef<Core.Model.Gameplay.Skills.Skill> GetNewItemRef(UserReadGuard user)
        {
            return new UserRef<Core.Model.Gameplay.Skills.Skill>(user, user.Skills.ResearchingSkill);
        }

        protected override Resources GetBoostCost(UserReadGuard user)
        {
            // Priced under the instant-skill boost kind by the researching skill's type id.
            return user.Shop.GetInstantObjectPrice(BoostTypeId.InstantSkill, user.Skills.ResearchingSkill.TypeId);
        }

        protected override BoostContext.State GetBoostContex()
        {
            return new BoostContext.State(ItemRef);
        }

        protected override BuyBoostCmd GetBoostCmd(UserRef<Core.Model.Gameplay.Skills.Skill> sceneObjectRef)
        {
            return new BuySkillBoostCmd(ItemRef);
        }

        protected override void SetProperty(UserReadGuard user)
        {
            var skill = user.Skills.ResearchingSkill;

            // The icon index is derived from the skill type.
            InventoryItem.Set(SkillsHelper.GetSkillIconIndex(skill.SkillType));
            Name.Set(skill.SkillType.Name);
        }

        public override void OpenForm()
        {
            AppViewModel.Forms.Open(FormType.CurrentUserInfoForm, new UserInfoBaseContext.State
            {
                TabToOpen = UserInfoBaseContext.Tab.Skills
            });
        }
    }
}
