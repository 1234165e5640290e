/*
 * Scientific center view model that gives its base a NordsTechTreeContext as the tech tree when it
 * is constructed.
 */
using Assets.Mobile.ViewModel.Base.Forms.ScientificCenter;

namespace Assets.Mobile.ViewModel.Nords.Forms.ScientificCenter
{
    public class NordsScientificCenterContext : ScientificCenterContext
    {
        public NordsScientificCenterContext() : base(new NordsTechTreeContext())
        {
            
        }
    }
}
