using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.UI.Text
{
    /// <summary>
    /// How the UIText on this object is drawn: whether markup in the text is read as markup, and
    /// the colour of its shadow or outline.
    /// </summary>
    public class UITextEffect : MonoBehaviour
    {
        public bool Encoding = true;

        public Color EffectColor = Color.black;
    }
}
