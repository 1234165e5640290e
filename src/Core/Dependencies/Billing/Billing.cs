using System;
using Assets.Core.Dependencies.Billing.Data;
using Assets.Core.Dependencies.Utility;
using Json;
using UnityEngine;

namespace Assets.Core.Dependencies.Billing
{
    public class Billing : MonoBehaviour
    {
        #region constants

        public const string ObjectName = "BillingObjectReceiver";

        #endregion

        #region private member variables

        static bool _isInitialized;
        static Transaction _transaction;
        
        static Action _onCloseDelegate;

        #endregion

        #region public methods

        public static void Init()
        {
            if (_isInitialized)
            {
                return;
            }

#if (UNITY_WEBGL && !UNITY_EDITOR)
            JsCallback.TryAddCallback(JsCallbackHandler);
#else
            var bilingObj = PluginsHelper.CreateOrGetGameObject(ObjectName, true);
            PluginsHelper.AddComponentOrUseExists<Billing>(bilingObj);
#endif

            _isInitialized = true;
        }

        public static void ShowBank(ShowBankDto paramsDto)
        {
#if (UNITY_WEBGL && !UNITY_EDITOR)
            Application.ExternalCall(JsCallback.BillingFnName, ((int)BillingProcessType.Bank).ToString(), paramsDto.ToJsonStr());
#else
            // shouldn't be implemented for mobile
#endif
        }

        public static void StartTransaction(Transaction transaction)
        {
#if (UNITY_WEBGL && !UNITY_EDITOR)
            _transaction = transaction;
            if (!JsCallback.IsRegistered)
            {
                RegisterCallback();
            }
            Application.ExternalCall(JsCallback.BillingFnName, ((int)BillingProcessType.Transaction).ToString(), transaction.ToJson());
#else
            // shouldn't be implemented for mobile
#endif
        }

        public static void SetIdentity(Identity data)
        {
#if (UNITY_WEBGL && !UNITY_EDITOR)
            Application.ExternalCall(JsCallback.IdentityFnName, data.ToJsonStr());
#endif
        }

        public static void RegisterCallback()
        {
#if (UNITY_WEBGL && !UNITY_EDITOR)
            Application.ExternalCall(JsCallback.RegisterBillingFn);
#else
            // shouldn't be implemented for mobile
#endif
        }

        /// <summary>
        /// This method is used to register callback is invoked when the bank was closed (only on Web platform).
        /// </summary>
        public static void LogBankClosed(Action del)
        {
#if (UNITY_WEBGL && !UNITY_EDITOR)
            _onCloseDelegate = del;
            Application.ExternalCall(JsCallback.OnBankClosedFn);
#endif
        }

        #endregion

        #region event handlers

        static void JsCallbackHandler(string jsData)
        {
            var responce = jsData.FromJsonStr<BillingResponce>();

            if (responce == null)
            {
                return;
            }

            switch (responce.Code)
            {
                case BillingProcessType.RegularPacksLoaded:
                    break;

                case BillingProcessType.FbMobileRatesLoaded:
                    break;

                default:
                    if (_transaction != null)
                    {
                        _transaction.ProcessCallback(responce);
                    }
                    break;
            }
        }

        private static void OnWebBankClosed()
        {
            if (_onCloseDelegate != null)
            {
                _onCloseDelegate();
            }
        }

        #endregion
    }

    public class Identity
    {
        [Json.Json("appKey")]
        public string AppKey;

        [Json.Json("segmentId")]
        public int SegmentId;

        [Json.Json("userGameId")]
        public string UserGameId;

        [Json.Json("userSocialId")]
        public string UserSocialId;

        [Json.Json("userIp")]
        public string UserIp;

        [Json.Json("gameLocale")]
        public string GameLocale;

        [Json.Json("gameSessionId")]
        public string GameSessionId;

        [Json.Json("userEmail")]
        public string Email;
    }
}
