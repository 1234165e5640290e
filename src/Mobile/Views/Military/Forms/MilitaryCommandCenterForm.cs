/*
 * Declares the command-center form for MilitaryCommandCenterContext; its Type property always
 * reports FormType.CommandCenter, and internal limits it to this assembly.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Military.Forms.CommandCenter;

namespace Assets.Mobile.Views.Military.Forms
{
    internal class MilitaryCommandCenterForm : Form<MilitaryCommandCenterContext>
    {
        public override FormType Type
        {
            get { return FormType.CommandCenter; }
        }
    }
}
