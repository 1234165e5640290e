/*
 * Forces an immediate layout rebuild of LayoutRoot at the lifecycle point chosen by PerformOn:
 * Awake, each OnEnable, Start, or only when Rebuild is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    public class UUILayoutRebuilder : MonoBehaviour
    {
        public PerformType PerformOn;
        public RectTransform LayoutRoot;

        protected void Awake()
        {
            if(PerformOn == PerformType.OnAwake && CheckRoot())
                LayoutRebuilder.ForceRebuildLayoutImmediate(LayoutRoot);
        }

        protected void OnEnable()
        {
            if(PerformOn == PerformType.OnEnable && CheckRoot())
                LayoutRebuilder.ForceRebuildLayoutImmediate(LayoutRoot);
        }

        protected void Start()
        {
            if(PerformOn == PerformType.OnStart && CheckRoot())
                LayoutRebuilder.ForceRebuildLayoutImmediate(LayoutRoot);
        }

        /// <summary>
        /// Does nothing unless PerformOn is ByDemand.
        /// </summary>
        public void Rebuild()
        {
            if (PerformOn == PerformType.ByDemand && CheckRoot())
                LayoutRebuilder.ForceRebuildLayoutImmediate(LayoutRoot);
        }

        /// <summary>
        /// A missing root logs an error and skips the rebuild instead of passing null on.
        /// </summary>
        private bool CheckRoot()
        {
            if(LayoutRoot == null)
            {
                Debug.LogError(string.Format("UUILayoutRebuilder. Mising LayoutRoot."));
                return false;
            }
            return true;
        }
    }
}
