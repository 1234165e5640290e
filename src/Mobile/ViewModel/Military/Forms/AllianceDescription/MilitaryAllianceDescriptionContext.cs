/*
 * Gives the alliance description form the military variant of the alliance info control.
 */
namespace Assets.Mobile.ViewModel.Military.Forms.AllianceDescription
{
    using Assets.Mobile.ViewModel.Base.Forms.AllianceDescription;
    using Assets.Mobile.ViewModel.Military.Controls.Embassy;

    public class MilitaryAllianceDescriptionContext : AllianceDescriptionContex
    {
        public MilitaryAllianceDescriptionContext() : base(new MilitaryAllianceInfoControl())
        {
        }
    }
}
