/*
 * Ties property changes to a camera reset: each OnChange calls ResetCamera on the
 * CameraResetListener that OnAwake found on the same object.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;

namespace Assets.Core.Views.UnityUI.Common.Camera
{
    public class UUICameraResetListenerBinding : MultiPropertiesBinding<Property>
    {
        private CameraResetListener _cameraResetListener;
        protected override void OnAwake()
        {
            _cameraResetListener = gameObject.GetComponent<CameraResetListener>();
            // A missing listener makes startup fail with an exception instead of silently ignoring
            // later changes.
            if (_cameraResetListener == null)
            {
                throw new NullReferenceException(string.Format("{0}.ResetVirtualLayoutListener. " +
                    "UUIVirtualLayoutController is missing.", name));
            }
        }

        protected override void OnChange()
        {
            // Unity's null check also catches a listener that has been destroyed since OnAwake.
            if (_cameraResetListener == null)
            {
                return;
            }

            _cameraResetListener.ResetCamera();
        }

        /// <summary>
        /// Set to false, so by this flag's meaning an update of the context alone does not call
        /// OnChange.
        /// </summary>
        protected override bool CallOnChangeOnUpdateContext
        {
            get { return false; }
        }


        protected override PropertiesHelper<Property> CreateHelper()
        {
            return null;
        }
    }
}
