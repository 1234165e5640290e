/*
 * PaymentsPlugin.Init puts this component on the object named PaymentsReceiver and passes that
 * name to the store plugin, which then answers each request by calling one of these methods. Each
 * method parses its JSON payload and raises the one matching event with the result. Listeners
 * subscribe through PaymentsPlugin.Receiver and get product lists, purchase lists or FaultDto
 * values.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Network.GameServer.Dto;
using Json;
using UnityEngine;

namespace Assets.Core.Dependencies.Payments
{
    /// <summary>
    /// The store plugin calls these methods by name with a JSON payload: a list of products or
    /// purchases on success, a FaultDto (an EPaymentErrorCode and a message) on failure.
    /// </summary>
    public class PaymentsReceiver : MonoBehaviour
    {
        /// <summary>
        /// Every event starts with an empty handler, so raising it needs no null check, even before
        /// anyone subscribes.
        /// </summary>
        public event Action<FaultDto> OnInitFailedEvent = f => { };
        public event Action<List<Product>> OnStoreProductsLoadSuccessEvent = p => { };
        public event Action<List<Purchase>> OnStorePurchasesLoadSuccessEvent = p => { };
        public event Action<FaultDto> OnStoreLoadFailedEvent = f => { };
        public event Action<List<Purchase>> OnPurchasesSuccessEvent = p => { };
        public event Action<FaultDto> OnPurchaseFailedEvent = f => { };
        public event Action OnConsumeSuccessEvent = () => { };
        public event Action<FaultDto> OnConsumeFailedEvent = f => { };

        public void OnInitFailed(string json)
        {
            OnInitFailedEvent(json.FromJsonStr<FaultDto>(false));
        }

        public void OnStoreProductsLoaded(string json)
        {
            OnStoreProductsLoadSuccessEvent(json.FromJsonStr<List<Product>>(false));
        }

        public void OnStorePurchasesLoaded(string json)
        {
            OnStorePurchasesLoadSuccessEvent(json.FromJsonStr<List<Purchase>>(false));
        }

        public void OnStoreLoadFailed(string json)
        {
            OnStoreLoadFailedEvent(json.FromJsonStr<FaultDto>(false));
        }

        public void OnPurchasesSucceeded(string json)
        {
            OnPurchasesSuccessEvent(json.FromJsonStr<List<Purchase>>(false));
        }

        public void OnPurchaseFailed(string json)
        {
            OnPurchaseFailedEvent(json.FromJsonStr<FaultDto>(false));
        }

        /// <summary>
        /// The product id is not passed on, so subscribers learn only that a consume succeeded, not
        /// which product it was.
        /// </summary>
        public void OnConsumeSucceeded(string productId)
        {
            OnConsumeSuccessEvent();
        }

        public void OnConsumeFailed(string json)
        {
            OnConsumeFailedEvent(json.FromJsonStr<FaultDto>(false));
        }
    }
}
