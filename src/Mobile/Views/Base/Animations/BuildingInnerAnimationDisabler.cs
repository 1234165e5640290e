/*
 * Turns the building's animators on only while the watched SectorBuildingControl reports the
 * Normal state, and off for any other state. Awake subscribes to InfoControl's
 * OnBuildingStateChanged and OnDestroy unsubscribes, so the handler lives exactly as long as this
 * component. The IAnimatorControl property gates the handler by toggling this component's enabled
 * flag.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base.Common.Animations;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Animations
{
    public class BuildingInnerAnimationDisabler : MonoBehaviour, IAnimatorControl
    {
        #region Private fields

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public properties

        public SectorBuildingControl InfoControl;
        public List<Animator>        BuildingAnimators;

        #endregion
        
        #region Public methods

        /// <summary>
        /// If InfoControl is unassigned, the component only logs a warning and never subscribes, so
        /// it never touches the animators.
        /// </summary>
        protected void Awake()
        {
            if (InfoControl == null)
            {
                Log.Warn("Required InfoControl is missing.", null, gameObject);
                return;
            }

            InfoControl.OnBuildingStateChanged += OnStateStateChanged;
        }

        #endregion
        
        #region Private methods

        private void OnStateStateChanged(SectorBuildingInfoContext.BuildingState state)
        {
            // State changes that arrive while disabled are dropped, and enabling the component
            // again does not reapply the current state.
            if (!enabled)
            {
                return;
            }

            foreach (var animator in BuildingAnimators)
            {
                if (animator != null)
                {
                    // Null entries are skipped. Each remaining animator runs only for Normal, so
                    // any other state value stops it.
                    animator.enabled = state == SectorBuildingInfoContext.BuildingState.Normal;
                }
            }
        }
        /// <summary>
        /// Removing the handler keeps the control from calling into this destroyed component.
        /// </summary>
        protected void OnDestroy()
        {
            if (InfoControl != null)
            {
                InfoControl.OnBuildingStateChanged -= OnStateStateChanged;
            }
        }

        #endregion

        #region IAnimatorControl implementation

        public bool EnabledAnimationControl
        {
            get
            {
                return enabled;
            }
            set
            {
                // This only flips this component's enabled flag. The handler stays subscribed but
                // ignores state changes while the component is disabled.
                enabled = value;
            }
        }

        #endregion
    }
}
