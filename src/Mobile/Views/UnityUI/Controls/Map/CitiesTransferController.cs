/*
 * Specializes the generic transfer controller for city transfers, adding no members.
 */
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Map
{
    public class CitiesTransferController : BaseTransferController<CitiesTransferContext>
    {
    }
}
