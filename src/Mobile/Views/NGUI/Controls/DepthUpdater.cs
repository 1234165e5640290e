/*
 * Keeps this widget's depth equal to Target's depth by copying it in Awake and again on each
 * change of Target. Only a Target that is set before Awake gets the change subscription.
 */
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls
{
    [RequireComponent(typeof(UIWidget))]
    public class DepthUpdater : MonoBehaviour
    {
        public UIWidget Target;
        private UIWidget _current;

        private void Awake()
        {
            _current = this.GetComponent<UIWidget>();
            if (Target != null)
            {
                Target.onChange += UpdateDepth;
            }
            UpdateDepth();
        }

        private void UpdateDepth()
        {
            if (_current != null && Target != null)
            {
                _current.depth = Target.depth;
            }
        }
    }
}
