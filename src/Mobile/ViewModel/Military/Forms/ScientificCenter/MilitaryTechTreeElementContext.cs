/*
 * Backs one node of the military technology tree. It resolves the scene object behind SoRef from a
 * user read guard and publishes lock state, research progress, level text and a black-crystal flag
 * as bindable properties. Refresh first runs the base refresh, then derives progress from the
 * object's construction info, and finally raises OnRefresh so listeners read the updated values.
 * SetValues fills the level and lock data. Both methods return early when the reference resolves
 * to null.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.ScientificCenter;

namespace Assets.Mobile.ViewModel.Military.Forms.ScientificCenter
{
    public class MilitaryTechTreeElementContext : TechTreeElementContext
    {
        public readonly BoolProperty TopIsActive = new BoolProperty();
        public readonly BoolProperty BottomIsActive = new BoolProperty();
        public readonly BoolProperty LeftIsActive = new BoolProperty();
        public readonly BoolProperty RightIsActive = new BoolProperty();
        public readonly BoolProperty SquareIsActive = new BoolProperty();
        public readonly BoolProperty LongIsActive = new BoolProperty();
        public readonly FloatProperty ProgressStartValue = new FloatProperty();
        public readonly FloatProperty ProgressLeftTime = new FloatProperty();
        public readonly BoolProperty IsLocked = new BoolProperty();

        /// <summary>
        /// Backing delegate for OnRefresh. It is invoked only at the end of a Refresh that found a
        /// scene object, never on the null path above it.
        /// </summary>
        private Action<MilitaryTechTreeElementContext> onRefresh;
        public event Action<MilitaryTechTreeElementContext> OnRefresh
        {
            add { onRefresh += value; }
            remove { onRefresh -= value; }
        }

        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);
            var so = SoRef.Get(user);
            if (so == null)
            {
                IsLocked.Set(true);
                ProgressLeftTime.Set(0);
                ProgressStartValue.Set(0);
                return;
            }
            // Progress is stored as a percentage, so 50 becomes a start value of 0.5. Both values
            // must be present; otherwise the start is 0 and the remaining time is positive
            // infinity.
            if (so.ConstructionInfo.LeftTime != null && so.ConstructionInfo.Progress != null)
            {
                ProgressStartValue.Set(so.ConstructionInfo.Progress.Value / 100f);
                ProgressLeftTime.Set((float)so.ConstructionInfo.LeftTime.Value.TotalSeconds);
            }
            else
            {
                ProgressStartValue.Set(0);
                ProgressLeftTime.Set(float.PositiveInfinity);
            }
            if (onRefresh != null) onRefresh(this);
        }

        public override void SetValues(UserReadGuard user)
        {
            var so = SoRef.Get(user);
            if (so == null)
            {
                return;
            }
            SetLevelParams(so);
            // SetLevelParams runs before IsDeveloped and IsAvailable are read here. The node is
            // locked only when it is neither developed nor available.
            IsLocked.Set(!IsDeveloped && !IsAvailable);

            // Shows, for example, "3/10" for level 3 of a maximum of 10.
            Level.Set(String.Format("{0}/{1}", so.Level, so.MaxLevel));

            // Marks the node as a black-crystal element when the level 1 price includes any black
            // crystals. A missing level info or price leaves the flag false.
            var levelInfo = so.Type.SaleableInfo.GetLevelInfo(1);
            IsBlackCrystalElement.Set(levelInfo != null && levelInfo.Price != null && levelInfo.Price.BlackCrystals > 0);
        }

        public int GetLevel(UserReadGuard user)
        {
            // Returns 0 when no scene object is referenced, without resolving it.
            return SoRef.IsNull ? 0 : SoRef.Get(user).Level;
        }

        public int GetMaxLevel()
        {
            // The maximum level is the number of level entries in the type's technology info, or 0
            // when there is no type.
            return Type == null ? 0 : Type.TechnologyInfo.LevelInfos.Length;
        }
	}
}
