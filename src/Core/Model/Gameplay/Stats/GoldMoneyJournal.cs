/*
 * Serializable ledger of gold money movements, kept as separate income and spending lists. Each
 * record holds a source, a time, an amount and an optional balance.
 */
using Assets.Core.Model.Gameplay.Shop;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Json;
using System;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Stats
{
    public class GoldMoneyJournal
    {
        [JsonAttribute("i")]
        public List<GoldMoneyJournalRecord> IncomeRecords;
		[JsonAttribute("s")]
        public List<GoldMoneyJournalRecord> SpendingRecords;
    }
	
	public class GoldMoneySource
	{
		[JsonAttribute("t")]
		public GoldMoneySourceType Type;
		/// <summary>
		/// Maps a source id to a count for the source type above.
		/// </summary>
		[JsonAttribute("s")]
		public Dictionary<long, long> CountBySourceId;
		[JsonAttribute("i")]
		public BlackMarketItemId? BlackMarketItemId;
	}
    
    public class GoldMoneyJournalRecord
    {
        [JsonAttribute("s")]
        public GoldMoneySource Source;
        [JsonAttribute("t")]
        public DateTime RecordTime;
        [JsonAttribute("a")]
        public double Amount;
		/// <summary>
		/// Nullable, so a record can carry no balance.
		/// </summary>
		[JsonAttribute("b")]
		public double? Balance;
    }
}
