/*
 * Builds one billing transaction with chained setters, sends it through Billing, and turns the
 * replies into handler calls. The setters fill a TransactionData that ToJson serializes when
 * Billing.StartTransaction forwards it to the page. On WebGL, that same call makes this object the
 * single transaction to which Billing's JS handler passes replies. Handlers should be attached
 * before Start, because a reply that finds a null handler is dropped.
 */
using System;
using Json;

namespace Assets.Core.Dependencies.Billing.Data
{
    public class Transaction
    {
        /// <summary>
        /// Created once in the constructor and never replaced; every Set method writes into it, and
        /// ToJson reads it.
        /// </summary>
        private readonly TransactionData _data;
        /// <summary>
        /// Passed as the first argument to the success and error handlers; it stays null if
        /// SetCustomData is never called.
        /// </summary>
        private CustomCallbackData _customCallbackData;

        private Action _onPaymentInitiated;
        private Action<CustomCallbackData, object> _onSuccess;
        private Action<CustomCallbackData, object> _onError;
        private Action<CustomCallbackData, object> _onStartTransactionError;
        private Action<CustomCallbackData, object> _onStartTransactionSuccess;

        public Transaction()
        {
            _data = new TransactionData();
        }

        public void Start()
        {
            Billing.StartTransaction(this);
        }

        /// <summary>
        /// Billing's JS handler calls this for every reply code except the two pack-loading codes.
        /// A Transaction code uses the start pair with no initiated handler, a Payment code uses
        /// all three payment handlers, and any other code is ignored. For example, {code: Payment,
        /// status: Initiated} runs only the OnPaymentInitiated handler.
        /// </summary>
        public void ProcessCallback(BillingResponce responce)
        {
            if (responce.Code == BillingProcessType.Transaction)
            {
                InvokeCallback(responce, _onStartTransactionSuccess, _onStartTransactionError, null);
            }
            else if(responce.Code == BillingProcessType.Payment)
            {
                InvokeCallback(responce, _onSuccess, _onError, _onPaymentInitiated);
            }
        }

        #region custom data

        public Transaction SetCustomData(CustomCallbackData value)
        {
            _customCallbackData = value;
            return this;
        }

        #endregion

        #region parameters

        /// <summary>
        /// Each setter writes one field of _data and returns this, so calls chain, e.g. new
        /// Transaction().SetProviderId(2).SetAmount(4.99f).Start(). A field that is never set keeps
        /// its default: 0 for ProviderId and null for the nullable fields.
        /// </summary>
        public Transaction SetProviderId(int id)
        {
            _data.ProviderId = id;
            return this;
        }

        public Transaction SetProviderMode(int mode)
        {
            _data.ProviderMode = mode;
            return this;
        }

        public Transaction SetPriceId(int id)
        {
            _data.PriceId = id;
            return this;
        }

        public Transaction SetAmount(float value)
        {
            _data.Amount = value;
            return this;
        }

        public Transaction SetCurrency(string value)
        {
            _data.Currency = value;
            return this;
        }

        public Transaction SetQuestId(int id)
        {
            _data.QuestId = id;
            return this;
        }

        public Transaction SetOfferId(int id)
        {
            _data.OfferId = id;
            return this;
        }

        public Transaction SetPromotionId(int id)
        {
            _data.PromotionId = id;
            return this;
        }

        public Transaction SetTriggerId(int id)
        {
            _data.TriggerId = id;
            return this;
        }

        public Transaction SetDescription(params object[] prms)
        {
            return this;
        }
        #endregion

        #region callbacks

        public Transaction OnPaymentInitiated(Action onInitiated)
        {
            _onPaymentInitiated = onInitiated;
            return this;
        }

        public Transaction OnPaymentSuccess(Action<CustomCallbackData, object> onSuccess)
        {
            _onSuccess = onSuccess;
            return this;
        }

        public Transaction OnPaymentError(Action<CustomCallbackData, object> onError)
        {
            _onError = onError;
            return this;
        }

        public Transaction OnStartTransactionError(Action<CustomCallbackData, object> onError)
        {
            _onStartTransactionError = onError;
            return this;
        }

        #endregion

        /// <summary>
        /// After this, payment replies find no handlers and are dropped; the request data and the
        /// custom data are kept.
        /// </summary>
        public void Destroy()
        {
            _onPaymentInitiated = null;
            _onStartTransactionError = null;
            _onPaymentInitiated = null;
            _onSuccess = null;
            _onError = null;
            
        }

        #region private methods


        public string ToJson()
        {
            return _data.ToJsonStr();
        }

        /// <summary>
        /// Status decides which of the three delegates runs, so at most one runs per reply. A null
        /// delegate is skipped, and a status other than Initiated, Success or Error does nothing.
        /// Success and error handlers both receive _customCallbackData and the raw Payload.
        /// </summary>
        private void InvokeCallback(BillingResponce responce, Action<CustomCallbackData, object> success, Action<CustomCallbackData, object> error, Action initiated)
        {
            if (responce.Status == BillingStatusType.Initiated)
            {
                if (initiated != null)
                {
                    initiated();
                }
            }
            else if (responce.Status == BillingStatusType.Success)
            {
                if (success != null)
                {
                    success(_customCallbackData, responce.Payload);
                }
            }
            else if (responce.Status == BillingStatusType.Error)
            {
                if (error != null)
                {
                    error(_customCallbackData, responce.Payload);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Wire form of a transaction; the nullable fields are still null when no setter has touched
    /// them.
    /// </summary>
    public class TransactionData
    {
        [Json.Json("paymentProviderId")]
        public int ProviderId;

        [Json.Json("paymentProviderMode")]
        public int? ProviderMode;

        [Json.Json("paymentDescription")]
        public string Descriiption;

        [Json.Json("currency")]
        public string Currency;

        [Json.Json("amount")]
        public float? Amount;

        [Json.Json("priceId")]
        public int? PriceId;

        [Json.Json("questId")]
        public int? QuestId;

        [Json.Json("offerId")]
        public int? OfferId;

        [Json.Json("promotionId")]
        public int? PromotionId;

        [Json.Json("triggerId")]
        public int? TriggerId;
    }
}
