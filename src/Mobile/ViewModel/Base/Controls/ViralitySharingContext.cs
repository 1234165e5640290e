using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    /// <summary>
    /// The sharing control of a form; it is made for the form it sits on.
    /// </summary>
    public class ViralitySharingContext : SimpleContext
    {
        public readonly FormType Type;

        public ViralitySharingContext(FormType type)
        {
            Type = type;
        }
    }
}
