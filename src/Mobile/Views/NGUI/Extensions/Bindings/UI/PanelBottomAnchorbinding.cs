/*
 * Switches a UIPanel's bottom anchor offset by a bound boolean: true uses Offset1 and false uses
 * Offset2, measured from TargetObject's transform. The panel must be on the same GameObject, and
 * nothing happens if the panel or TargetObject is missing.
 */
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Binding/Panel Bottom Anchor Binding")]
    [System.Serializable]
    public class PanelBottomAnchorBinding : BooleanBinding
    {
        public int Offset1;
        public int Offset2;
        public GameObject TargetObject;

        private UIPanel _uiPanel;

        protected override void OnAwake()
        {
            _uiPanel = gameObject.GetComponent<UIPanel>();
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (_uiPanel == null || TargetObject == null)
            {
                return;
            }
            // An existing anchor target is kept, and TargetObject is used only when none is set.
            if (_uiPanel.bottomAnchor.target == null)
            {
                _uiPanel.bottomAnchor.target = TargetObject.transform;
            }

            _uiPanel.bottomAnchor.absolute = newValue ? Offset1 : Offset2;
            // Applies the new absolute offset right away instead of waiting for the panel's own
            // anchor update.
            _uiPanel.UpdateAnchors();
        }
    }
}
