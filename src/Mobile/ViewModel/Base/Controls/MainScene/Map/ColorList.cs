/*
 * Unity component exposing an editable list of colors, initial capacity two.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map
{
    public class ColorList : MonoBehaviour
    {
        public List<Color> Colors = new List<Color>(2);
    }
}
