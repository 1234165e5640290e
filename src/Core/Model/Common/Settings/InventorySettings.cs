using System;
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.Settings
{
    /// <summary>
    /// Values use prefix matching and take only the text between the first and second colon. A
    /// missing or unparsable value leaves the field at zero (TimeSpan.Zero or 0).
    /// </summary>
    public class InventorySettings
    {
        public bool Enabled;        
        public TimeSpan StorageTime;

        public int PurchaseStorageSlotCount;
        public long FirstPowderSec;
        
        #region Construct

        public InventorySettings(SignInResultDto dto)
        {
            // Exact whole-entry match, unlike the prefix lookups in the Build methods.
            Enabled = dto.SignInParameters.Contains("inventory_settings_enabled");

            BuildStorageTime(dto);
            BuildPurchaseStorageSlotCount(dto);
            BuildFirstPowderSec(dto);
        }

        private void BuildStorageTime(SignInResultDto dto)
        {
            string targert = dto.SignInParameters.Find(p => p != null && p.StartsWith("inventory_keep_dropped_item_sec"));
            if (targert == null)
            {
                return;
            }

            var chunks = targert.Split(':');
            double seconds;
            // Example: "inventory_keep_dropped_item_sec:3600" gives a one-hour StorageTime.
            if (chunks.Length > 1 && double.TryParse(chunks[1], out seconds))
            {
                StorageTime = TimeSpan.FromSeconds(seconds);
            }
        }

        private void BuildPurchaseStorageSlotCount(SignInResultDto dto)
        {
            string targert = dto.SignInParameters.Find(p => p != null && p.StartsWith("inventory_purchase_storage_slot_count"));
            if (targert == null)
            {
                return;
            }

            var chunks = targert.Split(':');
            int count;
            if (chunks.Length > 1 && int.TryParse(chunks[1], out count))
            {
                PurchaseStorageSlotCount = count;
            }
        }

        private void BuildFirstPowderSec(SignInResultDto dto)
        {
            string targert = dto.SignInParameters.Find(p => p != null && p.StartsWith("inventory_first_powder_sec"));
            if (targert == null)
            {
                return;
            }

            var chunks = targert.Split(':');
            int count;
            // Parsed as int, so values beyond int range fail and leave FirstPowderSec at 0 even
            // though the field is long.
            if (chunks.Length > 1 && int.TryParse(chunks[1], out count))
            {
                FirstPowderSec = count;
            }
        }

        #endregion
    }
}
