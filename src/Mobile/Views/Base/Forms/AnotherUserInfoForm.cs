/*
 * Form bound to AnotherUserInfoContext that only reports FormType.AnotherUserInfoForm; all other
 * behaviour comes from the generic Form base.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;

namespace Assets.Mobile.Views.Base.Forms
{
    public class AnotherUserInfoForm : Form<AnotherUserInfoContext>
    {
        #region Form implementation
        
        public override FormType Type
        {
            get { return FormType.AnotherUserInfoForm; }
        }

        #endregion
    }
}
