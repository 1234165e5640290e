/*
 * Form over MilitaryRadarContext; its Type property always returns FormType.RadarForm.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.Radar;

namespace Assets.Mobile.Views.Military.Forms {
    public class MilitaryRadarForm : Form<MilitaryRadarContext> {
        public override FormType Type { get { return FormType.RadarForm; } }
    }
}
