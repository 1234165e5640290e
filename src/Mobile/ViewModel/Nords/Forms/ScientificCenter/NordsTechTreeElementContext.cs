using System;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.ScientificCenter;

namespace Assets.Mobile.ViewModel.Nords.Forms.ScientificCenter
{
    public class NordsTechTreeElementContext : TechTreeElementContext
    {
        /// <summary>
        /// Raised on every refresh so the owning tree can recompute connector lines.
        /// </summary>
        public  event Action<NordsTechTreeElementContext> OnRefresh;
        public readonly BoolProperty TopIsActive = new BoolProperty();
        public readonly BoolProperty BottomIsActive = new BoolProperty();
        public readonly BoolProperty LeftIsActive = new BoolProperty();
        public readonly BoolProperty RightIsActive = new BoolProperty();
        public readonly BoolProperty SquareIsActive = new BoolProperty();
        public readonly FloatProperty ProgressStartValue = new FloatProperty();
        public readonly FloatProperty ProgressLeftTime = new FloatProperty();
        public readonly BoolProperty IsLocked = new BoolProperty();

        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);

            var so = SoRef.Get(user);
            if (so == null)
            {
                return;
            }
            if (so.ConstructionInfo.LeftTime != null && so.ConstructionInfo.Progress != null)
            {
                // Progress arrives in percent and is stored as a 0–1 fraction: 40 becomes 0.4.
                ProgressStartValue.Set(so.ConstructionInfo.Progress.Value / 100f);
                ProgressLeftTime.Set((float)so.ConstructionInfo.LeftTime.Value.TotalSeconds);
            }
            else
            {
                ProgressStartValue.Set(0);
                // Without active research, infinite time left together with zero progress means
                // nothing is running.
                ProgressLeftTime.Set(float.PositiveInfinity);
            }
            if(OnRefresh != null)
                OnRefresh(this);

            // Set after OnRefresh, so a handler reading IsLocked still sees the previous value.
            IsLocked.Set(!IsDeveloped && !IsAvailable);
        }

        public override void SetValues(UserReadGuard user)
        {
            var so = SoRef.Get(user);
            if (so == null)
            {
                return;
            }

            SetLevelParams(so);

            var localizer = Localizer.Instance;
            // Shows "level of max" until the technology reaches MaxLevel, then a finished label.
            Level.Set(so.Level != so.MaxLevel
                          ? localizer.Localize("forms-techInfo-level", so.Level, so.MaxLevel)
                          : localizer.Localize("forms-scientificCenter-finishedTechnology"));

            IsBlackCrystalElement.Set(so.SaleableInfo != null && so.SaleableInfo.Price != null && so.SaleableInfo.Price.BlackCrystals > 0);
        }
    }
}
