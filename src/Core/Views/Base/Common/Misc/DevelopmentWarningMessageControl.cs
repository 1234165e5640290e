using System.Reflection;
using Assets.Core.Dependencies.Logging;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
    /// <summary>
    /// Shows WarningRoot, and logs the warning, when GetWarningString has something to say;
    /// otherwise WarningRoot stays hidden.
    /// </summary>
    public abstract class DevelopmentWarningMessageControl : MonoBehaviour
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public GameObject WarningRoot;

        protected void Start()
        {
            var warning = GetWarningString();
            var show = !string.IsNullOrEmpty(warning);
            if (show)
            {
                Log.Warn(warning);
            }

            if (WarningRoot != null)
            {
                WarningRoot.SetActive(show);
            }
        }

        protected abstract string GetWarningString();
    }
}
