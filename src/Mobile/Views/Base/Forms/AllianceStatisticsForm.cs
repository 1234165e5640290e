/*
 * Form bound to AllianceStatisticsContext that reports FormType.AllianceStatiscticsForm, spelled
 * as in the enum; all other behaviour is inherited.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.AllianceStatistics;

namespace Assets.Mobile.Views.Base.Forms
{
    public class AllianceStatisticsForm : Form<AllianceStatisticsContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.AllianceStatiscticsForm; }
        }

        #endregion
    }
}
