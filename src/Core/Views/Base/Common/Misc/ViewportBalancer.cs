using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
    /// <summary>
    /// Shares the screen width between two cameras: a Balance of -1 gives it all to First, 1 all
    /// to Second, and 0 half to each.
    /// </summary>
    public class ViewportBalancer : MonoBehaviour
    {
        public Camera First;
        public Camera Second;

        private float _balance = -1f;

        public float Balance
        {
            get { return _balance; }
            set
            {
                _balance = Mathf.Clamp(value, -1f, 1f);
                Apply();
            }
        }

        private void Apply()
        {
            var secondShare = (_balance + 1f) / 2f;
            if (First != null)
            {
                First.rect = new Rect(0f, 0f, 1f - secondShare, 1f);
            }
            if (Second != null)
            {
                Second.rect = new Rect(1f - secondShare, 0f, secondShare, 1f);
            }
        }
    }
}
