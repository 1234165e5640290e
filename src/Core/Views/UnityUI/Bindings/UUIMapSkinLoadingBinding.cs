/*
 * A map-skin loading binding that adds no behaviour of its own when the current skin is set. Once
 * a skin item is loaded, it points the PressHsv button effect at that item's HslController.
 */
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.UnityUI.Common.Buttons;
using Assets.Core.Views.UnityUI.Common.Rendering;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings
{
    [PublicAPI]
    public class UUIMapSkinLoadingBinding: MapSkinLoadingBaseBinding
    {
        public ButtonPressHsv PressHsv;


        protected override void SetCurrentSkin(GameObject target)
        {

        }

        protected override void AddHsvHandler()
        {
            // Either a missing PressHsv or a loaded object without an HslController ends the call
            // without a change, so PressHsv keeps its previous target.
            if (!PressHsv) return;
            var hslController = CurrentItem.Object.GetComponent<HslController>();
            if (!hslController) return;
            PressHsv.Target = hslController;
        }
    }
}
