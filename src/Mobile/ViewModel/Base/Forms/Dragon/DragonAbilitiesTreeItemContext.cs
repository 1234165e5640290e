/*
 * One cell of the dragon ability tree, bound to a static tree element and showing that ability's
 * level, availability, VIP flag and research timer. Set assigns the element and its ability type,
 * and Refresh then reads the user's dragon to fill the displayed values. While research is in
 * progress, the cell also subscribes to normalized ticks so the remaining time keeps updating.
 */
using System.Linq;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Base.Forms.Dragon
{
    public class DragonAbilitiesTreeItemContext : ThreeElementContext, ISettableContext<TreeElement>
    {
        public readonly IntProperty AbilityId = new IntProperty();
        public readonly BoolProperty IsVip = new BoolProperty();
        public readonly IntProperty TreeNumber = new IntProperty();
        public readonly BoolProperty IsWizardTarget = new BoolProperty();

        /// <summary>
        /// The setter ignores null and an unchanged value, so a missing type never clears the id
        /// and name already shown.
        /// </summary>
        private AbilityType _type = null;
        public AbilityType Type
        {
            get { return _type; }
            set
            {
                if (_type == value || value == null)
                    return;

                _type = value;
                AbilityId.Set(_type.Id);
                Name.Set(_type.Name);
            }
        }

        /// <summary>
        /// Dragon changes matter only for a cell that holds an ability. The per-tick subscription
        /// exists only while research runs, which is why SetValues resubscribes when IsInProgress
        /// changes.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            if (Type != null)
            {
                Subscriber.Enable(user.Dragon.OnChanged);
            }

            if (IsInProgress)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

        /// <summary>
        /// Marks the cell as wizard target when the element's type id equals the quest technology
        /// id.
        /// </summary>
        public void Set(TreeElement dataElement)
        {
            DataElement = dataElement;
            Type = StaticData.Current.DragonAbilitiesData.GetAbilityType(DataElement.TypeId);
            IsWizardTarget.Set(DataElement.TypeId == QuestsUtils.QuestTechTypeId);

            MarkAsDirty();
        }

        /// <summary>
        /// The ability type is written straight to the field, preferring the type from the user's
        /// own ability over the static lookup. AbilityId and Name keep the values set through the
        /// property.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            if (DataElement == null)
                return;

            RefreshRoutes();

            IsDataExists.Set(Type != null && DataElement.TypeId != -1);
            if (IsDataExists)
            {
                var ability = user.Dragon.GetAbility(DataElement.TypeId);
                _type = ability != null ? ability.AbilityType 
                        : StaticData.Current.DragonAbilitiesData.GetAbilityType(DataElement.TypeId);

                if (_type != null)
                    SetValues(user);
            }

            RefreshOnNormalized(user);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            if (user.Dragon.Abilities == null)
                return;

            var ability = user.Dragon.Abilities.FirstOrDefault(ab => ab.TypeId == DataElement.TypeId);
            if (ability != null && ability.ConstructionInfo.LeftTime != null)
            {
                SetTime(ability.ConstructionInfo.LeftTime.Value);
            }
        }

        /// <summary>
        /// Requires DataElement and the type to be set, since both are used without checks. An
        /// ability at level 2 whose type has 5 level entries gives a level text with 2 and 5. The
        /// cell counts as available when research is running, or when it is not yet developed and
        /// the prerequisite condition holds.
        /// </summary>
        public virtual void SetValues(UserReadGuard user)
        {
            var ability = user.Dragon.GetAbility(DataElement.TypeId);
            var isAvailableFirstRank = _type.RequiredAbilities == null || !user.Dragon.HasRequired(_type.Id);
            var isDeveloped = ability != null && ability.ConstructionInfo.Level > 0;
            var isInProgress = ability != null && ability.ConstructionInfo.IsInProgress;
            var currentLevel = !isDeveloped ? 0 : ability.ConstructionInfo.Level;
            var maxLevel = _type.LevelInfos.Count;

            SetTextColor(currentLevel, maxLevel);
            IsVip.Set(_type.GroupId == AbilityGroupId.Vip);
            TreeNumber.Set((int) _type.TreeId);

            Level.Set(Localizer.Instance.Localize("forms-techInfo-level", currentLevel, maxLevel));

            IsAvailable.Set((isAvailableFirstRank && !isDeveloped) || isInProgress);
            IsDeveloped.Set(isDeveloped);

            ShowTime.Set(isInProgress);
            // When this Set reports true, the cell is marked dirty and resubscribed so Subscribe
            // can add or drop the per-tick subscription.
            if (IsInProgress.Set(isInProgress))
            {
                MarkAsDirtyAndResubscribe();
            }
        }

        /// <summary>
        /// Opens the ability info form for this cell's type, asking it to return to this form after
        /// research.
        /// </summary>
        public void OnOpenCallback()
        {
            AppViewModel.Forms.Open(FormType.DragonAbilityInfoForm, new DragonAbilityInfoContext.State
            {
                TypeId = _type.Id, OpenPreviousAfterResearch = true
            });
        }
    }
}
