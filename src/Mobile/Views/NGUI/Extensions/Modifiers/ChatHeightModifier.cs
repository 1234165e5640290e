using Assets.Core.Dependencies.Utility;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Modifiers
{
    /// <summary>
    /// Tells whether the chat is lifted over the on-screen keyboard.
    /// </summary>
    public class ChatHeightModifier : MonoBehaviour
    {
        /// <summary>
        /// True while the keyboard reports a height.
        /// </summary>
        public bool IsShown
        {
            get { return (int) NativeKeyboardManager.KeyboardSize != 0; }
        }
    }
}
