/*
 * Layer manager that installs the Unity UI layer view when constructed.
 */
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Core.Views.UnityUI.Extensions.Navigation
{
    public class LayerManagerUUI : LayerManager
    {
        public LayerManagerUUI()
        {
            View = new LayerManagerViewUUI();
        }
    }
}
