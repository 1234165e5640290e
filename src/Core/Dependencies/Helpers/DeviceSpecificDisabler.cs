using UnityEngine;

namespace Assets.Core.Dependencies.Helpers
{
    public class DeviceSpecificDisabler : MonoBehaviour
    {
        public GameObject[] Objects;

        public string GpuVendorName;

        public string CpuName;

        protected void Awake()
        {
            // Only the device value is lowercased, so GpuVendorName and CpuName must be entered in
            // lower case. An empty field matches a device that reports no name. If both checks
            // match, Disable runs twice, with the same result.
            if (DeviceManager.GetGpuVendorName().ToLower() == GpuVendorName)
            {
                Disable();
            }

            if (DeviceManager.GetCpuName().ToLower() == CpuName)
            {
                Disable();
            }
        }

        private void Disable()
        {
            foreach (var item in Objects)
            {
                item.SetActive(false);
            }
        }
    }
}
