/*
 * Holds one decoded web billing reply; Billing routes it on Code, Transaction on Status, and
 * Payload passes through untyped.
 */
using Json;

namespace Assets.Core.Dependencies.Billing.Data
{
    public class BillingResponce
    {
        [Json.Json("code")]
        public BillingProcessType Code;

        [Json.Json("status")]
        public BillingStatusType Status;

        [Json.Json("payload")]
        public object Payload;
    }
}
