/*
 * Writes each Color handed to SetNewValue into a Shadow component's effect color, using the Shadow
 * on the same GameObject when none is assigned.
 */
namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    using Assets.Core.Views.Base.Common.Bindings.UI;
    using UnityEngine;
    using UnityEngine.UI;

    internal class UUIMultiShadowColorBinding : MultiValueBinding<Color>
    {
        public Shadow GraphicsReceiver;

        protected override void OnAwake()
        {
            if (this.GraphicsReceiver == null)
            {
                this.GraphicsReceiver = this.gameObject.GetComponent<Shadow>();
            }

            // Throwing here makes a missing Shadow fail at awake rather than silently dropping
            // colors later.
            if (this.GraphicsReceiver == null)
            {
                throw new System.NullReferenceException("GraphicsReceiver == null");
            }
        }

        protected override void SetNewValue(Color color)
        {
            var graphicsReceiver = this.GraphicsReceiver;
            // GraphicsReceiver is a public field and may be cleared after awake, so a null
            // receiver just skips the update.
            if (graphicsReceiver == null)
            {
                return;
            }

            graphicsReceiver.effectColor = color;
        }
    }
}
