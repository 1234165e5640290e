/*
 * Sets the color of a Graphic from the value chosen by the multi-value binding. It uses the
 * assigned GraphicsReceiver, or else the Graphic on the same object.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    internal class UUIMultiColorBinding : MultiValueBinding<Color>
    {
        public Graphic GraphicsReceiver;

        protected override void OnAwake()
        {
            // An inspector-assigned receiver takes priority. OnAwake throws only if neither source
            // provides a Graphic.
            if (GraphicsReceiver == null)
            {
                GraphicsReceiver = gameObject.GetComponent<Graphic>();
            }
            if (GraphicsReceiver == null)
            {
                throw new NullReferenceException("GraphicsReceiver == null");
            }
        }

        protected override void SetNewValue(Color color)
        {
            if (GraphicsReceiver == null)
            {
                return;
            }

            GraphicsReceiver.color = color;
        }
    }
}
