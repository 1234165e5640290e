/*
 * LayoutElement with an optional maximum width and height that cap the preferred sizes it reports;
 * a value of exactly -1 means no cap. The setters mark the layout dirty only when SetStruct
 * reports an actual change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    [RequireComponent(typeof (RectTransform))]
    [ExecuteInEditMode]
    [AddComponentMenu("Layout/Layout Element Extended", 140)]
    public class LayoutElementExtended : LayoutElement
    {
        [SerializeField] private float m_MaxWidth = -1;
        [SerializeField] private float m_MaxHeight = -1;

        public virtual float maxWidth
        {
            get { return (m_MaxWidth); }
            set
            {
                if (SetStruct(ref m_MaxWidth, value))
                    SetDirty();
            }
        }

        public virtual float maxHeight
        {
            get { return (m_MaxHeight); }
            set
            {
                if (SetStruct(ref m_MaxHeight, value))
                    SetDirty();
            }
        }

        public override float preferredWidth
        {
            get
            {
                // Example: base preferred width 300 with maxWidth 200 gives 200, and with -1 gives
                // 300; any other value caps, including negatives other than -1.
                return m_MaxWidth != -1 ? Math.Min(base.preferredWidth, m_MaxWidth) : base.preferredWidth;
            }
        }

        public override float preferredHeight
        {
            get
            {
                return m_MaxHeight != -1 ? Math.Min(base.preferredHeight, m_MaxHeight) : base.preferredHeight;
            }
        }

        public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
        {
            // Returns false and leaves the value as it is when it already equals the new one, so
            // an unchanged assignment does not dirty the layout.
            if (currentValue.Equals(newValue))
                return false;

            currentValue = newValue;
            return true;
        }
    }
}
