using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Mobile.Views.NGUI.Extensions.Buttons;

namespace Assets.Mobile.Views.Stormfall.MainScene.Sector.Building
{
    /// <summary>
    /// Turns a click on the building's collider into the bound command.
    /// </summary>
    public class SectorBuildingSimpleBinding : CommandBinding
    {
        public DragHandler ColliderHandler;

        protected override void OnAwake()
        {
            if (ColliderHandler != null)
            {
                ColliderHandler.Clicked += InvokeCommand;
            }
        }

        /// <summary>
        /// Unsubscribes on destroy so the drag handler does not keep calling a destroyed binding.
        /// </summary>
        protected override void OnDestroyed()
        {
            if (ColliderHandler != null)
            {
                ColliderHandler.Clicked -= InvokeCommand;
            }
        }
    }
}
