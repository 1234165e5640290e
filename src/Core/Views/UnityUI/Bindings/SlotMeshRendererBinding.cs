/*
 * Swaps the mesh on the object's MeshFilter as the bound boolean changes: true selects
 * PurchasedState and false selects SellingState.
 */
using Assets.Core.Views.Base.Common.Bindings;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings
{
    public class SlotMeshRendererBinding : BooleanBinding
    {
        public Mesh PurchasedState;
        public Mesh SellingState;

        private MeshFilter _filter;

        protected override void OnAwake()
        {
            base.OnAwake();

            _filter = GetComponent<MeshFilter>();

            // A missing MeshFilter throws during OnAwake, so the problem shows up at startup
            // rather than when the first value is applied.
            if (_filter == null)
                throw new System.Exception("UIWidget wasn't found (MeshFilter)");
        }

        protected override void ApplyNewValue(bool newValue)
        {
            _filter.mesh = newValue ? PurchasedState : SellingState;
        }
    }
}
