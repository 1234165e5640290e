/*
 * Stored payment transaction id with its date and refund flag, plus helpers that split
 * dot-separated transaction strings.
 */
using Json;
using System;

namespace Assets.Core.Model.Gameplay.Stats {
	public class PaymentTransaction {
		[JsonAttribute("i")]
		public string TransactionId;

		[JsonAttribute("d")]
		public DateTime Date;
		
        [JsonAttribute("r")]
        public bool Refunded;

		/// <summary>
		/// txn must contain a dot; "a.b.c" gives "a".
		/// </summary>
		public static string ParseUid(string txn) {
			return txn.Substring(0, txn.IndexOf("."));
		}

		public static string ParseAdditionalParam(string txn) {
			var parts = txn.Split('.');
			// Returns the third part, or null when there are fewer than three.
			if (parts.Length < 3) return null;
			return parts[2];
		}
	}
}
