/*
 * Data-only types that the Json attribute mapper fills from, or writes to, short JSON keys. Only
 * the attribute names matter on the wire, so a field can be renamed freely, but changing a key
 * changes the format. PromotionPackageDto describes one limited-time offer and travels in a list
 * on ShowBankDto, which Billing.ShowBank serializes for the web page. Each offer keeps its prices
 * per string key in PromoPackageCurrency and its rewards in two BonusPackage lists. Start and end
 * dates stay raw strings, and nothing here parses them.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Dependencies.Billing.Data
{
    public class PromotionPackageDto
    {
        [Json.Json("oi")]
        public int OfferId;

        [Json.Json("i")]
        public int PromoId;

        [Json.Json("pr")]
        public int PromoRunId;
        
        [Json.Json("pk")]
        public int PromoOfferId;

        [Json.Json("t")]
        public PromoType PromoType;

        [Json.Json("c")]
        public int PricePackId;

        [Json.Json("d")]
        public Dictionary<string, PromoPackageCurrency> PromoPackageCurrency;

        [Json.Json("h")]
        public string PromoName;

        [Json.Json("m")]
        public int BonusEquality;

        [Json.Json("g")]
        public string StartDate;

        [Json.Json("v")]
        public string EndDate;

        [Json.Json("p")]
        public List<BonusPackage> PrimaryBonuses;

        [Json.Json("s")]
        public List<BonusPackage> SecondaryBonuses;

        [Json.Json("a")]
        public int PurchasesAvailable;

        [Json.Json("gm")]
        public int GoldAmount;
    }

    public class PromoPackageCurrency
    {
        [Json.Json("ao")]
        public double OldAmount;

        [Json.Json("an")]
        public double NewAmount;

        [Json.Json("g")]
        public int GoldMoney;

        [Json.Json("gb")]
        public int GoldBonusMoney;
    }

    public class BonusPackage
    {
        [Json.Json("toolTipText")]
        public string Name;

        [Json.Json("imageUrl")]
        public string PreviewImage;

        [Json.Json("isCrystal")]
        public bool IsCrystal;

        [Json.Json("count")]
        public int Count;

        [Json.Json("numCount")]
        public int Capacity;
    }
}
