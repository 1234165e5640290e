/*
 * Unity Button whose OnSelect is empty, so the base class's selection handling never runs on
 * select events.
 */
namespace Assets.Core.Views.UnityUI.Common.Buttons
{
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class UUIHoverButton : Button
    {
        public override void OnSelect(BaseEventData data)
        {
        }
    }
}
