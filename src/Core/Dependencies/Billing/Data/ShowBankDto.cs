using System.Collections.Generic;
using Json;

namespace Assets.Core.Dependencies.Billing.Data
{
    /// <summary>
    /// Serialized and passed to the page together with the bank process type, only on WebGL player
    /// builds. Other builds never send it.
    /// </summary>
    public class ShowBankDto
    {
        /// <summary>
        /// ID of the current quest where the event happened.
        /// 0 indicates that event occurred outside the game quest
        /// </summary>
        [Json.Json("pp")]
        public int QuestId;

        /// <summary>
        /// ID of limited-time promotion special offer
        /// </summary>
        [Json.Json("poi")]
        public int PromotionPackageId;

        /// <summary>
        /// A list of sale packs, in the same shape as DirectDeposit.
        /// </summary>
        [Json.Json("pl")]
        public List<SaleObject> AggressiveDeposit;

        /// <summary>
        /// A single sale pack. It may be absent when the bank is opened without one.
        /// </summary>
        [Json.Json("dd")]
        public SaleObject DirectDeposit;

        /// <summary>
        /// The promotion packages shown in the bank. Each one carries its own start and end date
        /// strings.
        /// </summary>
        [Json.Json("pr")]
        public List<PromotionPackageDto> PromotionPackages;

        /// <summary>
        /// Current server time in string format. Because of time zones issue it's necessary 
        /// to take not local time but server time for correct calculation the difference in time between local and server time.
        /// Then you will be able to get the remaining time special offer is active correctly.
        /// </summary>
        [Json.Json("stn")]
        public string ServerDateTime;
    }
}
