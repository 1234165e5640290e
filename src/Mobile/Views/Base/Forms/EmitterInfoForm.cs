/*
 * Form bound to EmitterInfoContext that only reports FormType.EmitterInfoForm; all other behaviour
 * comes from the generic Form base class.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Emitters;

namespace Assets.Mobile.Views.Base.Forms
{
    public class EmitterInfoForm : Form<EmitterInfoContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get
            {
                return FormType.EmitterInfoForm;
            }
        }

        #endregion
    }
}
