using Assets.Mobile.ViewModel.Stormfall.Forms.Embassy;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Stormfall.Forms
{
    /// <summary>
    /// Alliance emitters screen for Stormfall.
    /// </summary>
    public class AllianceEmittersForm : Form<StormfallAllianceEmittersContext>
    {
        public override FormType Type
        {
            get { return FormType.AllianceEmittersForm; }
        }
    }
}
