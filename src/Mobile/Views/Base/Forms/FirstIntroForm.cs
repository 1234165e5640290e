/*
 * Form bound to FirstIntroContext that only reports FormType.FirstIntroForm; all other behaviour
 * comes from the generic Form base.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Forms
{
    public class FirstIntroForm : Form<FirstIntroContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get
            {
                return FormType.FirstIntroForm;
            }
        }

        #endregion
    }
}
