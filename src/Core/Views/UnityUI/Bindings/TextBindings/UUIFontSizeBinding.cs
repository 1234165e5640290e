/*
 * Binds an int to the font size of a UI Text, taken from the Receiver field or else from the same
 * game object; OnAwake throws when neither supplies one, and SetNewValue ignores values while
 * there is no receiver.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings.UI;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Bindings.TextBindings
{
    class UUIFontSizeBinding : MultiValueBinding<int>
    {
        public Text Receiver;

        protected override void OnAwake()
        {
            if (Receiver == null)
            {
                Receiver = gameObject.GetComponent<Text>();
            }
            if (Receiver == null)
            {
                throw new NullReferenceException("GraphicsReceiver == null");
            }
        }

        protected override void SetNewValue(int value)
        {
            if (Receiver == null)
            {
                return;
            }

            Receiver.fontSize = value;
        }
    }
}
