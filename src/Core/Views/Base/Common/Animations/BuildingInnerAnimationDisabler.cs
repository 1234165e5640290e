using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base.Common.Animations;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations
{
    /// <summary>
    /// Disables building animation when building is not in its normal state
    /// See SectorBuildingInfoContext.BuildingState
    /// </summary>
    public class BuildingInnerAnimationDisabler : MonoBehaviour, IAnimatorControl
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SectorBuildingControl InfoControl;
        public List<Animator> BuildingAnimators;

        protected void Awake()
        {
            if (InfoControl == null)
            {
                Log.Warn("Required InfoControl is missing.", null, gameObject);
            }
            else
            {
                // The subscription is made once, in Awake, so only the InfoControl assigned by
                // then is followed.
                InfoControl.OnBuildingStateChanged += OnStateStateChanged;
            }
        }

        private void OnStateStateChanged(Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings.SectorBuildingInfoContext.BuildingState state)
        {
            if (!enabled)
                return;

            // Any state other than Normal turns each animator off, and Normal turns it back on.
            // Null entries in the list are skipped. Animators keep their current setting until the
            // first state change arrives.
            foreach (Animator animator in BuildingAnimators)
                if (animator != null)
                    animator.enabled = state == Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings.SectorBuildingInfoContext.BuildingState.Normal;
        }

        protected void OnDestroy()
        {
            if (InfoControl != null)
            {
                // Unsubscribing stops InfoControl from calling into this destroyed component if
                // InfoControl outlives it.
                InfoControl.OnBuildingStateChanged -= OnStateStateChanged;
            }
        }

        #region IAnimatorControl implementation

        /// <summary>
        /// This reads and writes the MonoBehaviour's own enabled flag.
        /// </summary>
        public bool EnabledAnimationControl
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }

        #endregion
    }
}
