/*
 * Writes the chosen int of several values as the font size of this GameObject's UIText. The label
 * is looked up in Reset and again in OnAwake, and OnAwake throws if it is missing.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings.UI;
using Assets.Mobile.Views.NGUI.Extensions.UI.Text;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI.Text
{
    [AddComponentMenu("Braredex/Bindings/Multi Font Size Binding")]
    public class MultiFontSizeBinding : MultiValueBinding<int>
    {
        protected UIText LabelReciver;

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, so the field is
        /// filled before play.
        /// </summary>
        protected void Reset()
        {
            LabelReciver = gameObject.GetComponent<UIText>();
        }

        protected override void OnAwake()
        {
            LabelReciver = gameObject.GetComponent<UIText>();
            if (LabelReciver == null)
            {
                throw new NullReferenceException("LabelReciver == null");
            }
        }

        protected override void SetNewValue(int value)
        {
            // This null check covers a value that arrives before OnAwake has run.
            if (LabelReciver == null)
            {
                return;
            }
            LabelReciver.fontSize = value;
        }
    }
}
