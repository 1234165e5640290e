/*
 * Reads per-user unit gameplay settings out of the sign-in parameters. Create looks for the entry
 * that starts with "us:" and deserializes the JSON after that prefix into these fields, with the
 * nested CooperativeAttack object read from key "c". If no such entry exists, a default instance
 * built from the field initializers is returned. CancelationPeriod is never read from JSON and is
 * set in code only on the parsed path.
 */
using Assets.Core.Model.Gameplay.Login;
using Json;
using System;

namespace Assets.Core.Model.Common.Settings
{
    public class UnitSettings
    {
        [JsonAttribute("e")]
        public bool BunkerEnabled = false;
        [JsonAttribute("i")]
        public bool MinesEnabled = false;
        [JsonAttribute("b")]
        public bool BunkerLimitsRobbery = false;
        [JsonAttribute("d")]
        public bool DailyIncomingLimitEnabled = false;
        [JsonAttribute("m")]
        public long DailyIncomingMoneyLimit = 0L;
        [JsonAttribute("u")]
        public long DailyIncomingUraniumLimit = 0L;
        [JsonAttribute("t")]
        public long DailyIncomingTitaniteLimit = 0L;
        [JsonAttribute("p")]
        public int DailyIncomingDrawingsLimit = 0;

        /// <summary>
        /// Unlike the flags above, these fields have no initializers, so a default instance leaves
        /// them at 0 or null.
        /// </summary>
        [JsonAttribute("a")]
        public int MaximumAttackConsumption;
        [JsonAttribute("g")]
        public int MaximumCooperativeAttackConsumption;
        [JsonAttribute("c")]
        public CooperativeAttack CooperativeAttack;

        [JsonAttribute("n")]
        public bool NoviceProtectionEnabled = false;

        [JsonAttribute("l")]
        public bool EnableLevelLimitationsForMines = false;

        [JsonAttribute("w")]
        public long[] MaximumTowerLevelsAttackConsumption;

        [JsonAttribute("s")]
        public long MaximumMissileStrikeCapacity;

        [JsonAttribute("q")]
        public bool GemsEnabled = false;
        [JsonAttribute("f")]
        public int InitialGemCount = 0;
        [JsonAttribute("os")]
        public int[] InitialGemSlots = null;

        [JsonAttribute("h")]
        public bool LowLevelGemsExtractEnabled = false;
        [JsonAttribute("lg")]
        public int LowGemsExtractLevel;

        [JsonAttribute("y")]
        public int FastMovingBoost;

        [JsonAttribute("tc")]
        public bool TradingUnitCancellationEnabled;

        [JsonAttribute("zk")]
        public bool TradingCancelationForItemOnly;

        [JsonAttribute("mr")]
        public int? MinutesMovingToRaidLocation;

        [JsonAttribute("ms")]
        public double? MinutesMovingToFirstRaidLocation;

        [JsonAttribute("mf")]
        public double? MinutesMovingFromRaidLocation;

        /// <summary>
        /// Marked to be skipped by the JSON reader, so it can only be set in code.
        /// </summary>
        [JsonSkipAttribute]
        public TimeSpan CancelationPeriod;

        /// <summary>
        /// Returns a non-null instance whether or not the "us:" entry is present.
        /// </summary>
        public static UnitSettings Create(SignInResultDto dto)
        {
            // The predicate checks for null first, so null entries in the parameter list are
            // skipped and do not throw; List.Find returns null when nothing matches.
            string flagStr = dto.SignInParameters.Find(p => p != null && p.StartsWith("us:"));

            if (flagStr == null)
            {
                // Create default object.
                return new UnitSettings();
            }
            // The first colon is the one in the "us:" prefix, so colons inside the JSON payload
            // are kept: "us:{"e":true}" becomes "{"e":true}".
            int index = flagStr.IndexOf(':');
            var jsonString = flagStr.Substring(index + 1);
            var settings = JsonMain.FromJsonStr<UnitSettings>(jsonString, false);
            // Set after deserialization because the skipped field would otherwise stay at its zero
            // default.
            settings.CancelationPeriod = TimeSpan.FromMinutes(1.0);
            return settings;
        }
    }

    /// <summary>
    /// Nested settings object carried under key "c" of the unit settings JSON.
    /// </summary>
    public class CooperativeAttack
    {
        [JsonAttribute("e")]
        public bool Enabled = false;
        [JsonAttribute("s")]
        public int MaximumSupportUsersNumber = 0;
        [JsonAttribute("d")]
        public bool DisableSectorAttacks = false;
    }
}
