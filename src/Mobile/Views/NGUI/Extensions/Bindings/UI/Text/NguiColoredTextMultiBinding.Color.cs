/*
 * Extends the multi-value text binding with a color. Every occurrence of ColorKey in the formatted
 * text is replaced by the hex code of a color chosen from Colors by an int property. With
 * UseColorIndexPath off, a fixed property holding 0 is used, so Colors[0] or DefaultColor applies.
 * An index below 0 or past the list, or a null list, falls back to DefaultColor.
 */
using System.Collections.Generic;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI.Text
{

    [AddComponentMenu("NGUI/NData/Colored Text Multi Binding")]
    [System.Serializable]
    public class NguiColoredTextMultiBinding : NguiTextMultiBinding
    {
        public List<Color32> Colors;
        public Color32 DefaultColor = new Color32(255, 255, 255, 255);
        public string ColorKey = "ColorKey";
        
        public bool UseColorIndexPath = true;
        public BindingPath ColortIndexPath;

        private Property<int> _colorIndexProperty;
        private string _currentColor;

        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            // The color path is registered only when it will be used, matching the choice made in
            // Bind.
            if(UseColorIndexPath)
                RegisterPath(ref ColortIndexPath);
        }

        protected override void Bind()
        {
            base.Bind();
            _colorIndexProperty = UseColorIndexPath ? FindProperty<int>(ColortIndexPath) : new Property<int>(0);

            if (_colorIndexProperty != null)
            {
                // A change of color index reruns the same OnChange as the text values, so the
                // color and the text refresh together.
                _colorIndexProperty.OnChange += OnChange;
            }
        }
        
        protected override void OnChange()
        {
            // The color is computed before base.OnChange, which builds the text through
            // GetCurrentValue, so the text uses the new color.
            UpdateCurrentColor();
            base.OnChange();
        }

        private void UpdateCurrentColor()
        {
            if (_colorIndexProperty == null)
                return;

            var colorIndex = _colorIndexProperty.Value;
            if (colorIndex < 0 || Colors == null || colorIndex >= Colors.Count)
            {
                _currentColor = ColorToHex(DefaultColor);
            }
            else
            {
                _currentColor = ColorToHex(Colors[colorIndex]);
            }
        }

        protected override string GetCurrentValue()
        {
            // The replacement runs after formatting, so ColorKey is replaced wherever it appears,
            // including inside bound values; a format holding "[ColorKey]" gives "[ff0000]" for
            // opaque red.
            return base.GetCurrentValue().Replace(ColorKey, _currentColor);
        }

        private static string ColorToHex(Color32 c)
        {
            // The hex is lowercase, two digits per channel; alpha is added only when it is below
            // 255. For example, (255,128,0,255) gives "ff8000" and (255,128,0,128) gives
            // "ff800080".
            return c.a < 255 ? string.Format("{0:x2}{1:x2}{2:x2}{3:x2}", c.r, c.g, c.b, c.a) : string.Format("{0:x2}{1:x2}{2:x2}", c.r, c.g, c.b);
        }
    }
}
