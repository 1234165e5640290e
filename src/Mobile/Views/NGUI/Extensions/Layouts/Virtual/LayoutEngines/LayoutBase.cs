using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Layouts.Virtual.LayoutEngines
{
    /// <summary>
    /// A virtual layout engine: keeps only the controls near the view, asking Provider to create,
    /// place and remove them. IndexStart to IndexEnd is the range of data indexes built now.
    /// </summary>
    public abstract class LayoutBase<T> where T : class
    {
        public IControlProvider<T> Provider;

        public ControlsFillType FillType;

        /// <summary>
        /// The size of the view to fill.
        /// </summary>
        public Vector2 DesiredSize;

        public float Height { get; protected set; }

        public float Width { get; protected set; }

        public int IndexStart { get; protected set; }

        public int IndexCurrent { get; protected set; }

        public int IndexEnd { get; protected set; }

        public abstract void Clear();

        public abstract void StartLayout(int index);

        /// <summary>
        /// Moves the controls around item after it resized; gives how much the content grew.
        /// </summary>
        public abstract Vector2 OnItemSizeChanged(T item, Vector3 sizeDelta);

        /// <summary>
        /// Adds and removes controls after the content moved by offset; gives how far the kept
        /// controls were shifted.
        /// </summary>
        public abstract Vector2 OnContentMoved(Vector3 offset);

        public abstract bool IsOffsetFromStartToEnd(Vector3 offset);
    }
}
