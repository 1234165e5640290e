/*
 * Inspector-serialized description of what the wizard overlay shows for one step. It holds the
 * text and sound track names, flags for the shade, assistant, pointer and arrow, button
 * visibility, an arrow type and an animation state. BlocksScreen tells whether any blocking
 * element is on. MakeCopy gives the clone a step localizes before showing it.
 */
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard
{
    [System.Serializable]
    public class WizardStepUIState
    {
        #region Inspector Members

        public bool ResumePoint;

        public string Text;

        public string SounTrack;

        public bool LockUi;

        public bool AllowBlockerAcceptClicks;

        public bool ShowFullShade;

        public bool ShowGirl;

        public bool ShowCloseButton;

        public bool ShowNextButton;

        public bool ShowSkipButton;

        [EnumForInteger("WizardArrowTypes")]
        public int Arrow;

        public bool ShowPointingShade;

        public bool ShowPointer;

        public bool ShowArrow;

        public string ExtraText;

        public bool ShowExtraText;

        public bool ShowBigAssistant;

        public bool ShowSmallAssistant;

        public bool AlternativeMod;

        public bool ShowLockedZone;

        public WizardAnimationState AnimationState;

        #endregion

        #region Public Properties

        public bool BlocksScreen
        {
            get
            {
                // ShowGirl, ShowArrow, ShowPointer, ShowExtraText and the button flags do not
                // count toward blocking the screen.
                return LockUi || ShowFullShade || ShowBigAssistant || ShowSmallAssistant || ShowPointingShade || AlternativeMod || ShowLockedZone;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Shallow copy: the copy shares the original's AnimationState object; every other field is
        /// a value type or a string.
        /// </summary>
        public WizardStepUIState MakeCopy()
        {
            return MemberwiseClone() as WizardStepUIState;
        }

        #endregion
    }
}
