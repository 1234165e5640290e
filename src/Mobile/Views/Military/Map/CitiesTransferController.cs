/*
 * Binds the shared BaseTransferController behavior to CitiesTransferContext, adding no members of
 * its own.
 */
using Assets.Mobile.ViewModel.Military.Controls.MainScene.Map;
using Assets.Mobile.Views.UnityUI.Controls.Map;

namespace Assets.Mobile.Views.Military.Map
{
    public class CitiesTransferController : BaseTransferController<CitiesTransferContext>
    {
    }
}
