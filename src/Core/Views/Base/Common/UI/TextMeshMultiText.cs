/*
 * Copies one string into a main TextMesh and a list of extra TextMeshes. Inspector edits to any of
 * the three fields run OnTextChange through ObservableProperty, and SetText does the same at
 * runtime.
 */
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.UI
{
    public class TextMeshMultiText : MonoBehaviour
    {
        [ObservableProperty(EditedCallbackName = "OnTextChange")]
        public string Text;

        [ObservableProperty(EditedCallbackName = "OnTextChange")]
        public TextMesh MainLabel;

        [ObservableProperty(EditedCallbackName = "OnTextChange")]
        public List<TextMesh> SlaveLabels;

        public void SetText(string text)
        {
            Text = text;
            OnTextChange();
        }

        public void OnTextChange()
        {
            if (MainLabel)
            {
                MainLabel.text = Text;
            }

            // The Where filter uses Unity's object truth test to skip null or destroyed labels.
            foreach (TextMesh tm in SlaveLabels.Where(o => o))
            {
                tm.text = Text;
            }
        }
    }
}
