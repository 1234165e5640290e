/*
 * Lets a virtual layout engine create a control of type T for an item index, remove it, and read
 * or set its size, position, offset, pivot offset and visibility. FitContainerToPanel is a flag
 * the engine can read.
 */
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Layouts.Virtual.LayoutEngines
{
    public interface IControlProvider<T>
    {
        T AddControl(int index);

        void RemoveControl(T control);

        bool FitContainerToPanel { get; }

        bool IsControlVisible(T control);

        Vector2 GetControlSize(T control);

        Vector3 GetControlPosition(T control);

        Vector2 GetControlPivotOffset(T control);

        void SetControlPosition(T control, Vector3 position);

        void SetControlPositionOffset(T control, Vector3 offset);

        /// <summary>
        /// Returns a count of extra items; this interface does not say how the layout engine uses
        /// it.
        /// </summary>
        int GetAmountOfExtraItems();
    }
}
