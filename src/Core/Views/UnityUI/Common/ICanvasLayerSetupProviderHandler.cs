/*
 * Internal to its assembly; it exposes a single StartSetupCanvas call.
 */
namespace Assets.Core.Views.UnityUI.Common
{
    interface ICanvasLayerSetupProviderHandler
    {
        void StartSetupCanvas();
    }
}
