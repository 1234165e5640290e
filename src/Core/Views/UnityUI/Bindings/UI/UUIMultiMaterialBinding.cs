/*
 * Assigns the material chosen by the multi-value binding to a Graphic. It uses the assigned
 * GraphicsReceiver, or else the Graphic found on the same object.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    public class UUIMultiMaterialBinding : MultiValueBinding<Material>
    {
        public Graphic GraphicsReceiver;

        protected override void OnAwake()
        {
            if (GraphicsReceiver == null)
            {
                GraphicsReceiver = gameObject.GetComponent<Graphic>();
            }
            // OnAwake fails at once instead of failing later on the first value.
            if (GraphicsReceiver == null)
            {
                throw new NullReferenceException("GraphicsReceiver == null");
            }
        }

        protected override void SetNewValue(Material material)
        {
            if (GraphicsReceiver == null)
            {
                return;
            }

            GraphicsReceiver.material = material;
        }
    }
}
