/*
 * Describes one promotion offer whose fields are bound to short JSON keys. The parsed interface
 * settings and the client-side deadline are derived on first read and cached in fields the
 * serializer skips. Update copies another offer's fields in and clears both caches, and CalcHash
 * folds most fields into one integer.
 */
namespace Assets.Core.Model.Gameplay.PromotionOffers.Data
{
    using Assets.Core.Model.Gameplay.Common;
    using Json;
    using System;
    using System.Runtime.CompilerServices;

    public class UserPromotionOffer : IUpdatable<UserPromotionOffer>
    {
        [JsonAttribute("i")]
        public long OfferId;
        [JsonAttribute("t")]
        public PromotionOfferTypeId TypeId;
        [JsonAttribute("g")]
        public DateTime GivenTime;
        [JsonAttribute("v")]
        public DateTime ValidTill;
        [JsonAttribute("p")]
        public UnitedPrize Prize;
        /// <summary>
        /// A newly constructed offer starts with a usage count of 1 rather than 0.
        /// </summary>
        [JsonAttribute("u")]
        public int UsageCount = 1;
        [JsonAttribute("s")]
        public PromotionOfferStateId StateId;
        [JsonAttribute("n")]
        public bool ShowPurchaseDetails;
        [JsonAttribute("e")]
        public Guid PromotionExposureId;
        [JsonAttribute("h")]
        public int PackageId;
        [JsonAttribute("y")]
        public int PromotionId;
        [JsonAttribute("d")]
        public int? PromotionRunId;
        [JsonAttribute("b")]
        public int BoughtCount;
        [JsonAttribute("z")]
        public int PriceId;
        [JsonAttribute("r")]
        public UserPromotionOfferTriggerData TriggerData;
        [JsonAttribute("sp")]
        public UserPrize SubstractedPrize;
        /// <summary>
        /// Raw interface settings JSON, kept as a string and parsed only on demand by
        /// InterfaceSettings.
        /// </summary>
        [JsonAttribute("isj")]
        private string _interfaceSettingsJson;
        [JsonAttribute("gp")]
        public long GoldMoneyPrice;
        [JsonAttribute("bp")]
        public double BonusPercents;
        [JsonSkipAttribute]
        private PromotionOfferInterfaceSettings _interfaceSettings;
        [JsonSkipAttribute]
        private DateTime? _validTillClient;

        [JsonSkipAttribute]
        public PromotionOfferInterfaceSettings InterfaceSettings
        {
            get
            {
                // Parses the stored JSON on first access and keeps the result, so later reads
                // reuse the same object until Update clears the cache.
                return (this._interfaceSettings ?? (this._interfaceSettings = JsonMain.FromJsonStr<PromotionOfferInterfaceSettings>(this._interfaceSettingsJson, false)));
            }
        }

        [JsonSkipAttribute]
        public bool IsActive
        {
            get
            {
                // This relies on enum order: every state below Closed counts as live. It also
                // compares the shortened client deadline, not ValidTill, against server time.
                return ((this.StateId < PromotionOfferStateId.Closed) && (this.ValidTillClient > AppModel.ServerTime.UtcNow));
            }
        }

        [JsonSkipAttribute]
        public DateTime ValidTillClient
        {
            get
            {
                // Shifts the deadline earlier by the AdditionalPaymentMinutes setting and caches
                // it; for example, ValidTill 12:00 with 5 minutes gives 11:55. The setting is read
                // only when the cache is empty, so a changed setting takes effect after Update
                // clears it.
                return (this._validTillClient ?? (this._validTillClient = new DateTime?(this.ValidTill - TimeSpan.FromMinutes((double) AppModel.Settings.Features.AggressivePacks.AdditionalPaymentMinutes)))).Value;
            }
        }

        public void Update(UserEditGuard user, UserPromotionOffer other)
        {
            this.OfferId = other.OfferId;
            this.TypeId = other.TypeId;
            this.GivenTime = other.GivenTime;
            this.ValidTill = other.ValidTill;
            this.Prize = other.Prize;
            this.StateId = other.StateId;
            this.ShowPurchaseDetails = other.ShowPurchaseDetails;
            this.PromotionExposureId = other.PromotionExposureId;
            this.PackageId = other.PackageId;
            this.PromotionId = other.PromotionId;
            this.PromotionRunId = other.PromotionRunId;
            this.UsageCount = other.UsageCount;
            this.BoughtCount = other.BoughtCount;
            this.PriceId = other.PriceId;
            // Trigger data is merged through UpdatableUtils instead of taking the other object's
            // reference, unlike Prize and SubstractedPrize, which are assigned directly.
            UpdatableUtils.Update<UserPromotionOfferTriggerData>(user, ref this.TriggerData, other.TriggerData, null);
            this.SubstractedPrize = other.SubstractedPrize;
            this._interfaceSettingsJson = other._interfaceSettingsJson;
            this.GoldMoneyPrice = other.GoldMoneyPrice;
            this.BonusPercents = other.BonusPercents;
            // Both caches depend on fields just copied, so they are cleared here to be rebuilt on
            // the next read.
            this._validTillClient = null;
            this._interfaceSettings = null;
        }

        public int CalcHash()
        {
            // Each step multiplies the running value by 397 (0x18d) and XORs in the next field;
            // for OfferId 2 and a TypeId hash of 3, the first step gives 794 ^ 3 = 793. The long
            // OfferId is cast to int, keeping only its low 32 bits.
            int num = (int) this.OfferId;
            num = (0x18d * num) ^ this.TypeId.GetHashCode();
            num = (0x18d * num) ^ this.GivenTime.GetHashCode();
            num = (0x18d * num) ^ this.ValidTill.GetHashCode();
            num = (0x18d * num) ^ ((this.Prize == null) ? 0 : this.Prize.GetHashCode());
            num = (0x18d * num) ^ this.StateId.GetHashCode();
            num = (0x18d * num) ^ this.ShowPurchaseDetails.GetHashCode();
            num = (0x18d * num) ^ this.PromotionExposureId.GetHashCode();
            num = (0x18d * num) ^ this.PackageId;
            num = (0x18d * num) ^ this.PromotionId;
            num = (0x18d * num) ^ (!this.PromotionRunId.HasValue ? 0 : this.PromotionRunId.Value);
            num = (0x18d * num) ^ this.UsageCount;
            num = (0x18d * num) ^ this.BoughtCount;
            num = (0x18d * num) ^ this.PriceId;
            num = (0x18d * num) ^ ((this.TriggerData == null) ? 0 : this.TriggerData.CalcHash());
            num = (0x18d * num) ^ ((this.SubstractedPrize == null) ? 0 : this.SubstractedPrize.GetHashCode());
            // Both casts truncate: a BonusPercents of 12.7 contributes 12, so fractional changes
            // that stay below the next whole number leave the hash unchanged.
            num = (0x18d * num) ^ ((int) this.GoldMoneyPrice);
            return ((0x18d * num) ^ ((int) this.BonusPercents));
        }
    }
}
