/*
 * Holds the external slots feature settings read as JSON from the sign-in response, with nested
 * building settings. It derives the slot count and whether buildings are active. Create falls back
 * to a default instance when no value is found.
 */
using Assets.Core.Model.Gameplay.Login;
using Json;


namespace Assets.Core.Model.Common.Settings
{
	public class ExternalSlotsSettings
	{
		#region PersistentState
		[JsonAttribute("e")]
		public bool Enabled;
		[JsonAttribute("u")]
		public int[] SlotUnlockLevels;
		[JsonAttribute("m")]
		public double SecondsMovingToSlot;

		[JsonAttribute("s")]
		public ExternalBuildingsSettings BuildingsSettings;
		[JsonAttribute("b")]
		public bool ExternalBuildingInstantEnabled;

		#endregion

		public int SlotsCountLimit
		{
			// Each slot has one unlock level, so a null array means zero slots.
			get { return SlotUnlockLevels == null ? 0 : SlotUnlockLevels.Length; }
		}

		public bool BuildingsEnabled
		{
			get { return this.Enabled && this.BuildingsSettings.Enabled; }
		}

		public static ExternalSlotsSettings Create(SignInResultDto dto)
		{
			ExternalSlotsSettings isFeatureEnabled = FeatureSettings.GetValueJson<ExternalSlotsSettings>(dto, "external_slots_settings:");
			// In a default instance Enabled is false and SlotUnlockLevels is null, so
			// BuildingsEnabled short-circuits before reading the null BuildingsSettings, and
			// SlotsCountLimit is 0.
			return isFeatureEnabled ?? new ExternalSlotsSettings();
		}
	}

	public class ExternalBuildingsSettings
	{
		#region PersistentState
		[JsonAttribute("e")]
		public bool Enabled;
		[JsonAttribute("s")]
		public bool SecondBuildingsPackEnabled;
		[JsonAttribute("u")]
		public double UpgradeBoostScrewsPricePerMinute;
		[JsonAttribute("m")]
		public int[] MaxScrewsByCommandCenterLevel;
		#endregion
	}
}
