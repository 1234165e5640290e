using Assets.Mobile.ViewModel.Stormfall.Forms.MyItems;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Stormfall.Forms
{
    /// <summary>
    /// Stormfall screen listing the player's items.
    /// </summary>
    public class StormfallMyItemsForm : Form<StormfallMyItemsContext>
    {
        public override FormType Type
        {
            get { return FormType.MyItemsForm; }
        }
    }
}
