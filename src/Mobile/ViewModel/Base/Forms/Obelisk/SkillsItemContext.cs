/*
 * Shows one cell of the skill tree by tying a static tree element to the user's skill and its
 * skill type. The cell shows level text reduced by pending discards, progress time, availability,
 * whether a level can be discarded, and the instant boost cost. ObeliskContext calls Set while
 * building the tree and SetActualData during its refreshes, passing pending discard counts it
 * keeps itself. When the user's skills change, Refresh drops this type's pending discards in the
 * obelisk and updates its points label. Discard and boost clicks go back to the obelisk or open
 * popups and forms.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Skills;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Obelisk
{
    public class SkillsItemContext : ThreeElementContext, ISettableContext2<SkillsItemContext.State>
    {
        /// <summary>
        /// Filled in Set, or lazily by GetSkill when it is still null.
        /// </summary>
        private UserRef<Skill> _skillRef;
        /// <summary>
        /// Levels marked for discard on this skill; they are subtracted from the researched level
        /// everywhere it is shown or checked.
        /// </summary>
        private int _pointsToDiscard;
        private ObeliskContext _obelisk;
        private SkillType _type;
        
        public readonly IntProperty SkillIconIndex = new IntProperty();
        public readonly BoolProperty IsMovementSpeed = new BoolProperty();
        public readonly IntProperty TypeIconIndex = new IntProperty();
        public readonly BoolProperty AvailableToDiscard = new BoolProperty();
        public readonly BoolProperty AvailableToBoost = new BoolProperty();

        public readonly StringProperty BoostCost = new StringProperty();
        public readonly BoolProperty ForceBoost = new BoolProperty();

        public SkillType Type
        {
            get
            {
                return _type;
            }
            private set
            {
                // Same or null values are ignored, so once a type is set it never goes back to
                // null. A real change updates the icons, name and speed flag, then resubscribes.
                if ((object)_type == value || value == null)
                {
                    return;
                }
                _type = value;
                SkillIconIndex.Set(SkillsHelper.GetSkillIconIndex(_type));
                Name.Set((string)_type.Name);
                TypeIconIndex.Set((int)Type.EffectTypeId);
                IsMovementSpeed.Set(Type.EffectTypeId == SkillEffectTypeId.TroopsMovementSpeed);
                MarkAsDirtyAndResubscribe();
            }
        }

        public void Set(UserReadGuard user, State state)
        {
            DataElement = state.DataElement;
            _obelisk = state.Obelisk;
            // The pending count is read from the obelisk before the first SetData, so rebuilt
            // items keep existing marks.
            _pointsToDiscard = _obelisk.GetPointsToDiscard(DataElement.TypeId);
            Skill skill = user.Skills[DataElement.TypeId]; 
            _skillRef.Set(user, skill);
            Type = StaticData.Current.SkillData.GetSkillType(DataElement.TypeId);
            SetData(user);
            RefreshRoutes();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable<Skill>(user.Skills.OnChanged);
            Subscriber.EnableOnNormalized(user);
        }

        /// <summary>
        /// Runs after a skill change. It first refreshes with the current pending count, then drops
        /// this type's marks in the obelisk, shows 0 pending and recomputes the points label.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            SetActualData(user);
            if (Type == null)
            {
                return;
            }
            _obelisk.ClearDiscardPoints(Type.Id);
            SetActualData(user, 0);
            _obelisk.RefreshSkillPoints(user);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            Skill skill = GetSkill(user);
            if (skill == null)
            {
                return;
            }
            TimeSpan? skillTime = skill.ConstructionInfo.LeftTime;
            if (skillTime != null)
            {
                SetTime((TimeSpan)skill.ConstructionInfo.LeftTime);
            }
            // While researching with a forced boost, the gold price is recomputed on each
            // normalized refresh as the time left shrinks.
            if ((bool)IsInProgress && (bool)ForceBoost)
            {
                BoostCost.Set(user.Shop.GetInstantObjectPrice(BoostTypeId.InstantSkill, skill.TypeId).GoldMoney);
            }
            
        }

        /// <summary>
        /// The default of -1 keeps the current pending count; 0 or more replaces it.
        /// </summary>
        public void SetActualData(UserReadGuard user, int pointsToDiscard = -1)
        {
            if (pointsToDiscard > -1)
            {
                _pointsToDiscard = pointsToDiscard;
            }
            SetData(user);
        }

        /// <summary>
        /// values[0] is the level left, values[1] the maximum level.
        /// </summary>
        protected virtual string GetLevelString(params int[] values)
        {
            return Localizer.Instance.Localize("forms-techInfo-level", values[0], values[1]);
        }

        private void SetData(UserReadGuard user)
        {
            if (DataElement != null)
            {
                Type = StaticData.Current.SkillData.GetSkillType(DataElement.TypeId);
            }
            if (_type == null)
            {
                return;
            }
            Skill skill = GetSkill(user);
            // For example, level 5 with 2 pending shows 3 out of the number of LevelInfos entries.
            int researchedLevels = skill == null ? 0 : (skill.ConstructionInfo.Level - _pointsToDiscard);
            int maxLevel = _type.LevelInfos.Length;
            bool inProgress = skill != null && skill.ConstructionInfo.IsInProgress;
            Level.Set(GetLevelString(researchedLevels, maxLevel));
            SetTextColor(researchedLevels, maxLevel);
            IsDeveloped.Set(researchedLevels > 0);
            IsInProgress.Set(inProgress);
            // IsSkillAvailable and RefreshDiscardPossibility read IsInProgress, so it must be set
            // before them.
            IsAvailable.Set(IsSkillAvailable(user, skill));
            IsDataExists.Set(!(Type == null));
            ShowTime.Set(inProgress);
            AvailableToBoost.Set(inProgress);
            RefreshDiscardPossibility(user);
            // Without time boost items, boosting becomes a direct gold purchase.
            ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user));
            if (skill != null)
            {
                if (inProgress && (bool)ForceBoost)
                {
                    BoostCost.Set(user.Shop.GetInstantObjectPrice(BoostTypeId.InstantSkill, skill.TypeId).GoldMoney);
                }
            }
        }

        /// <summary>
        /// The helper must allow the skill, and it must be unstarted, at level 0, or in progress.
        /// </summary>
        protected virtual bool IsSkillAvailable(UserReadGuard user, Skill skill)
        {
            return SkillsHelper.IsAvailable(user, _type, skill) &&
                   (skill == null || skill.ConstructionInfo.Level == 0 || (bool)IsInProgress);
        }

        private void RefreshDiscardPossibility(UserReadGuard user)
        {
            Skill skill = GetSkill(user);
            int level = skill == null ? 0 : (skill.ConstructionInfo.Level - _pointsToDiscard);
            // Discard is blocked if any dependency entry of this type is researched or in progress
            // (per the obelisk) with Level not below the level left. For example, with 2 levels
            // left, an entry of Level 2 blocks and one of Level 1 does not.
            bool availableToDiscard = (skill != null) && (_type != null) && (level > 0) && !(bool)IsInProgress
                && !StaticData.Current.SkillsDependencies[_type.Id].Any(
                    i => _obelisk.IsResearchedOrInProgress(user, i.Id) && !(i.Level < level));
            AvailableToDiscard.Set(availableToDiscard);
        }

        public Skill GetSkill(UserReadGuard user)
        {
            // A null reference is resolved from the user's skills by the element's type id and
            // cached; with no element the result is null.
            if (_skillRef.IsNull)
            {
                if (DataElement == null)
                {
                    return null;
                }
                Skill skill = user.Skills[DataElement.TypeId];
                _skillRef.Set(user, skill);
                return skill;
            }
            return _skillRef.Get(user);
        }

        public void OnOpenCallback()
        {
            // Opens no info popup for type id -1 or while in change mode.
            if (_type.Id == -1 || (bool)_obelisk.ChangeModeEnabled)
            {
                return;
            }
            AppViewModel.Popups.Open(PopupType.SkillInfoPopup, DataElement);
        }

        public void OnDiscard()
        {
            using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
            {
                _obelisk.DiscardPoint(user, this);
            }
        }

        public void OnBoostClick()
        {
            // With a forced boost, the price is read and the mini bank confirmation runs
            // BuySkillBoostCmd. Otherwise the boost form opens only for a skill in progress with a
            // real type.
            if ((bool)ForceBoost)
            {
                Resources price;
                using (UserReadGuard user = AppModel.ReadUser())
                {
                    price = user.Shop.GetInstantObjectPrice(BoostTypeId.InstantSkill, DataElement.TypeId);
                }
                MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
                {
                    Price = price,
                    OnOkCallback = new BuySkillBoostCmd(_skillRef).Execute
                });
            }
            else if ((bool)IsInProgress && (_type.Id != -1))
            {
                AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_skillRef));
            }
        }

        /// <summary>
        /// Built by ObeliskContext.GetState for each tree element.
        /// </summary>
        public class State
        {
            public TreeElement DataElement;
            public ObeliskContext Obelisk;
        }
    }
}
