/*
 * Makes RecipientRect match SourceRect's world position, size and, optionally, pivot. This happens
 * at the lifecycle point chosen by PerformOn, or when Rebuild is called in ByDemand mode. Missing
 * rects log an error and skip the copy.
 */
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    public class UUISizeSetter : MonoBehaviour
    {
        public PerformType PerformOn;
        public RectTransform SourceRect;
        public RectTransform RecipientRect;

        public bool CopyPivot;

        protected void Awake()
        {
            if (PerformOn == PerformType.OnAwake && CheckRoot())
                SetSize();
        }

        protected void OnEnable()
        {
            if (PerformOn == PerformType.OnEnable && CheckRoot())
                SetSize();
        }

        protected void Start()
        {
            if (PerformOn == PerformType.OnStart && CheckRoot())
                SetSize();
        }

        public void Rebuild()
        {
            if (PerformOn == PerformType.ByDemand && CheckRoot())
                SetSize();
        }

        private void SetSize()
        {
            // The pivot is copied before the position so the copied position places the
            // recipient's new pivot on the source's.
            if (CopyPivot)
                RecipientRect.pivot = SourceRect.pivot;
            RecipientRect.position = SourceRect.position;

            var rect = RecipientRect.rect;

            // Size is set only when it differs; SetSizeWithCurrentAnchors adjusts sizeDelta so the
            // rect reaches the source's width and height under the recipient's own anchors.
            if (rect.size == SourceRect.rect.size) return;
            RecipientRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, SourceRect.rect.width);
            RecipientRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, SourceRect.rect.height);
        }

        private bool CheckRoot()
        {
            if (!SourceRect || !RecipientRect)
            {
                Debug.LogError(string.Format("UUISizeSetter. Check fields - some objects missing."));
                return false;
            }
            return true;
        }
    }
}
