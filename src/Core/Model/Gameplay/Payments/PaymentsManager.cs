using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Payments;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Advertising.Enum;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Stats;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
using UnityEngine;

namespace Assets.Core.Model.Gameplay.Payments
{
    public class PaymentsManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int MaxAttemptsCount = 1;


        public UserEvent OnProductsChange = new UserEvent("PaymentsManager.OnProductsChange");

        public UserEvent OnPurchasesChange = new UserEvent("PaymentsManager.OnPurchasesChange");

        public UserEvent OnPurchasesValidated = new UserEvent("PaymentsManager.OnPurchasesValidated");

        public UserEvent OnPurchasesFailed = new UserEvent("PaymentsManager.OnPurchasesFailed");
        
        private readonly Queue<Purchase> _consumeQueue = new Queue<Purchase>();
        
        public bool IsBusy { get; private set; }

        public List<IapProduct> Products;

        private List<Purchase> _purchases;
        
        private bool _isSilent;

        private int _attemptToLoadStore = MaxAttemptsCount;

        public PaymentsManager()
        {
            Log.Info("PaymentsManager: start initial process.");
            IsBusy = false;
            PaymentsPlugin.Init();

            if (PaymentsPlugin.Receiver != null)
            {
                PaymentsPlugin.Receiver.OnInitFailedEvent += OnOperationFailedCallback;
                PaymentsPlugin.Receiver.OnStoreProductsLoadSuccessEvent += OnStoreProductsSuccessCallback;
                PaymentsPlugin.Receiver.OnStorePurchasesLoadSuccessEvent += OnStorePurchasesLoadSuccessCallback;
                PaymentsPlugin.Receiver.OnStoreLoadFailedEvent += OnLoadStoreFailedCallback;
                PaymentsPlugin.Receiver.OnPurchasesSuccessEvent += OnPurchasesSuccessEvent;
                PaymentsPlugin.Receiver.OnPurchaseFailedEvent += OnOperationFailedCallback;
                PaymentsPlugin.Receiver.OnConsumeSuccessEvent += OnConsumeSuccessEvent;
                PaymentsPlugin.Receiver.OnConsumeFailedEvent += OnOperationFailedCallback;
            }
        }

        #region Properties

        public IEnumerable<IapProduct> GetVisibleProducts(UserReadGuard user)
        {
            var showSmallProducts = true;
            var settings = AppModel.Settings.Features.ProductsVisible;
            if (settings.DeviceTypes.Contains((int) AppModel.Settings.Device.DeviceType))
            {
                var deadline = user.Normalization.Time.Subtract(settings.Period);
                var noOneBigDeposit = user.Stats.Deposits.Count(d => d.Time > deadline && d.Amount < settings.Value) >= settings.Count;
                if (noOneBigDeposit)
                {
                    showSmallProducts = false;
                }
            }
            return Products?.Where(p => !p.IsHidden && (p.Amount >= settings.Value || showSmallProducts));
        }
        
        public bool HasPayments
        {
        	get { return _purchases != null && _purchases.Count > 0; }
        }
        #endregion

        #region Utils
        
        public bool CanMakePurchases()
        {
            return PaymentsPlugin.CanMakePurchases() && !IsBusy;
        }

        #endregion


        #region Callbacks

        private void OnStoreProductsSuccessCallback(List<Product> products)
        {
            Log.InfoFormat("Store products loading success: [Products={0}]", products == null ? 0 : products.Count);

            IsBusy = false;
            _isSilent = false;

            if (products != null)
            {
                for (var i = Products.Count - 1; i >= 0; i--)
                {
                    var iap = Products[i];

                    var details = products.Find(p => p.Sku == iap.ProductId);
                    if (details != null)
                    {
                        iap.ReferenceName = details.Title;
                        iap.Price = details.Price;
                    }
                    else
                    {
                        Products.RemoveAt(i);
                    }
                }
            }

            OnProductsChange.Enqueue();
        }

        private void OnStorePurchasesLoadSuccessCallback(List<Purchase> purchases)
        {
            Log.InfoFormat("Store purchases loading success: [Purchases={0}]", purchases == null ? 0 : purchases.Count);
            
            IsBusy = false;
            _isSilent = false;

            _purchases = purchases;

            OnPurchasesChange.Enqueue();
        }

        private void OnPurchasesSuccessEvent(List<Purchase> purchases)
        {
            if (purchases == null || purchases.Count == 0)
            {
                Log.Error("OnPurchasesSuccessEvent: purchases is " + (purchases != null ? "empty" : "null"));
                return;
            }

            Log.InfoFormat("Purchases success: [Count={0}]", purchases.Count);
            foreach (var purchase in purchases)
            {
                Log.Info(purchase.ToString());
            }

            IsBusy = false;
            if (AppModel.Debug.MustSkipPaymentValitation() == false)
            {
                ValidateOnServer(purchases);
            }
        }

        private void OnConsumeSuccessEvent()
        {
            Log.Info("Consume success");
            ConsumeNext();
        }

        private void OnOperationFailedCallback(FaultDto faultDto)
        {
            Log.WarnFormat("PaymentManager operation failed: [Code={0}] [ErrorCode={1}] [Message={2}]", faultDto.Code, faultDto.ErrorCode.ToString(), (object)faultDto.Message);
            
            IsBusy = false;
            if (_isSilent)
            {
                _isSilent = false;
                return;
            }

            AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
            ProcessError(faultDto);
        }

        private void OnLoadStoreFailedCallback(FaultDto faultDto)
        {
            IsBusy = false;
            if (0 < _attemptToLoadStore--)
            {
                Log.WarnFormat("PaymentManager load store failed: [Code={0}] [ErrorCode={1}] [Message={2}]. Start next attempt", faultDto.Code, faultDto.ErrorCode.ToString(), (object) faultDto.Message);
                AppModel.MainThread.DispatchOrEnqueue("PaymentManager.TryLoadStore", () => LoadStore(Products));
                return;
            }
            
            OnOperationFailedCallback(faultDto);
        }

        #endregion

        #region Entries
        /// <summary>
        /// Public initial method. Used for first launch or when user close shop windows.
        /// </summary>
        public void LoadStore(List<IapProduct> products)
        {
            if (products == null)
            {
                return;
            }
            Log.InfoFormat("Load store: [InProductsCount={0}]", products.Count);
            Products = products;
            PerformStoreLoading();
        }

        public void ResetLoadStoreAttemptsCount()
        {
            _attemptToLoadStore = MaxAttemptsCount;
        }

        public void ProcessLost()
        {
            if (_purchases == null || _purchases.Count == 0)
            {
                return;
            }

            Log.InfoFormat("Process unconsumed purchase's [Count={0}]", _purchases.Count);
            ValidateOnServer(_purchases);
        }
        
        public void PurchaseItem(IapProduct product)
        {
            if (product == null)
            {
                throw new NullReferenceException("IapProduct must be not null");
            }

            var socialId   = AppModel.Settings.GameServer.Credentials.UserSocialId;

            var payload = string.Format("{0}_{1}_{2}_{3}_{4}_{5}_{6}",
                AppModel.UserId,
                socialId,
                BuildSettings.ApplicationId,
                AppModel.Settings.GameServer.GameId,
                AppModel.Settings.GameServer.ClusterGroup,
                Guid.NewGuid(),
                AppModel.Settings.AppBundleName);
            
            Log.InfoFormat("Purchase item [ProductId={0}] [Payload={1}]", product.ProductId, payload);
            
            AppModel.Social.Facebook.TrackingManager.LogInitiateCheckout(socialId, product.ProductId, product.GoldMoney + product.GoldMoneyBonus);

            PerformPurchase(product, payload, GetHash(socialId));
        }

        public QuestDepositDiscount GetDiscountPackByOs(List<QuestDepositDiscount> discounts)
        {
            if (discounts == null || discounts.Count == 0)
            {
                return null;
            }

            if (AppModel.Settings.Device.DeviceType == DeviceOSId.WSA)
            {
                return discounts.FirstOrDefault(d => d != null && (d.Type == DepositType.AppStoreDollars || d.Type == DepositType.GooglePlayDollars));
            }
            
            if (AppModel.Settings.Device.DeviceType == DeviceOSId.Android)
            {
                return discounts.FirstOrDefault(d => d.Type == DepositType.GooglePlayDollars);
            }

            if (AppModel.Settings.Device.DeviceType == DeviceOSId.iOs)
            {
                return discounts.FirstOrDefault(d => d != null && d.Type == DepositType.AppStoreDollars);
            }

            return null;
        }
        #endregion
        
        public DepositType GetDepositType()
        {
            return AppModel.Settings.Device.DeviceType == DeviceOSId.Android ? DepositType.GooglePlayDollars : DepositType.AppStoreDollars;
        }

        #region Core methods

        private void PerformPurchase(IapProduct product, string payload, string hash)
        {
            AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
            IsBusy = true;
            PaymentsPlugin.PurchaseItem(product.ProductId, payload, hash);
        }
        

        private void PerformStoreLoading()
        {
            if (Products == null || Products.Count == 0)
            {
                return;
            }

            IsBusy = true;
            _isSilent = true;
            PaymentsPlugin.LoadStore(Products.Select(p => p.ProductId).ToArray());
        }

        private void ProcessError(FaultDto f, string steps = null)
        {
            OnPurchasesFailed.Enqueue();

            // → Payment was cancelled during purchase procedure 
            if (f.ErrorCode == ErrorCode.InAppUserCanceled)
            {
                if (!AppModel.IsActive)
                {
                    return;
                }
                using (var u = AppModel.ReadUserOrUseCurrent())
                {
                    AppModel.Social.Facebook.TrackingManager.LogPurchaseCancelled(u.RawSocialData.SocialId);
                }

                return;
            }
            
            // → Userhas already purchased this item
            if (f.ErrorCode == ErrorCode.InAppItemAlreadyOwned)
            {
                var m = new GlobalEventGameCmdError();
                m.Message = AppModel.Errors.GetMessage(f, ErrorSource.GameCommand);
                m.Buttons = ErrorDialogResult.Yes | ErrorDialogResult.No;
                m.ResultProcessingAction = r => {
                    if (r == ErrorDialogResult.Yes)
                    {
                        ProcessLost();
                    }
                };
            
                StaticEvent.DispatchEnqueue(m);
            }
            else
            {
                var m = new GlobalEventGameCmdError();
                m.Message = AppModel.Errors.GetMessage(f, ErrorSource.GameCommand);
                m.Buttons = ErrorDialogResult.Continue | ErrorDialogResult.Support;
                m.ResultProcessingAction = r => {
                        if (r == ErrorDialogResult.Support)
                        {
                            AppViewModel.KayakoSupport.OpenSupportForm(null);
                        }
                    };

                if (!string.IsNullOrEmpty(steps))
                {
                    m.Message.StepsMessage = steps;
                }
                StaticEvent.DispatchEnqueue(m);
            }
        }
        #endregion
        

        private void ValidateOnServer(List<Purchase> purchases)
        {
            ValidateAndroidPurchase(purchases);
        }

        private void ConsumeNext()
        {
            if (_consumeQueue.Count == 0)
            {
                IsBusy = false;
                return;
            }

            IsBusy = true;
            var p = _consumeQueue.Dequeue();

            Log.InfoFormat("Consume item [ProductId={0}]", p.ProductId);
            if (_purchases != null && _purchases.RemoveAll(purchase => purchase.ProductId == p.ProductId) > 0)
            {
                OnPurchasesChange.Enqueue();
            }

            try
            {
                PaymentsPlugin.ConsumeItem(p.ProductId);
            }
            catch (Exception exception)
            {
                Log.Error("Failed to consume item", exception);
            }
        }
        
        #region validation methods
        
        private void ValidateIosPurchase(List<Purchase> purchases)
        {
            if (purchases == null)
            {
                return;
            }

            foreach (var p in purchases)
            {
                if (!string.IsNullOrEmpty(p.OrderId) && !string.IsNullOrEmpty(p.DeveloperPayload)) continue;
                
                Log.InfoFormat("Purchase: [Product:{0}] [Time:{1}]", p.ProductId, p.PurchaseTime);
                if (string.IsNullOrEmpty(p.OrderId))
                {
                    Log.Error("Transaction id of purchase is null or empty!");
                }

                if (string.IsNullOrEmpty(p.DeveloperPayload))
                {
                    Log.Error("Payload of purchase is null or empty!");
                }
            }

            new PayAppleCmd(purchases, PaymentsPlugin.GetReceipt(), AppModel.Settings.AppBundleName)
                .IfOk(cmd =>
                      {
                          if (!(cmd is PayAppleCmd payCmd))
                          {
                              return;
                          }

                          ProcessPayCmdResponse(purchases, payCmd.Response.Value.Results);
                          ConsumeNext();
                      })
                .IfFinished(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                .Execute();
        }

        private void ValidateAndroidPurchase(List<Purchase> purchases)
        {
            if (purchases == null)
            {
                return;
            }

            new PayGoogleCmd(purchases, AppModel.Settings.AppBundleName)
                .IfOk(cmd =>
                      {
                          if (!(cmd is PayGoogleCmd payCmd))
                          {
                              return;
                          }

                          ProcessPayCmdResponse(purchases, payCmd.Response.Value.Results);
                          ConsumeNext();
                      })
                .IfFinished(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                .Execute();
        }

        private void ProcessPayCmdResponse(List<Purchase> purchases, PurchaseValidationResult[] results)
        {
            var isShowError = false;
            var isInvalidUser = false;
            var errorMessage = string.Empty;
            var errorCounter = 1;

            for (var i = 0; i < purchases.Count; i++)
            {
                var purchase = purchases[i];
                var result = results[i];
                
                Log.InfoFormat("Purchase validation result: [ProductID={0}] [Payload={1}] [Result={2}]", purchase.ProductId, purchase.DeveloperPayload, result.ToString());

                switch (result)
                {
                    case PurchaseValidationResult.Success:
                        _consumeQueue.Enqueue(purchase);
                        ReportSuccessPurchase();
                        OnPurchasesValidated.Enqueue();
                        break;
                        
                    // → Force close
                    case PurchaseValidationResult.InvalidSignature:
                    case PurchaseValidationResult.Duplicate:
                    case PurchaseValidationResult.InvalidProduct:
                    case PurchaseValidationResult.PurchaseExpired:
                    case PurchaseValidationResult.InvalidTransactionId:
                    case PurchaseValidationResult.InvalidReceipt:
                    case PurchaseValidationResult.ForceCloseTransaction:
                        isShowError = true;
                        errorMessage += string.Format("{0}. {1}\n", errorCounter++, ValidationErrorMessage(purchase, result, true));
                        _consumeQueue.Enqueue(purchase);
                        break;
                    // → Show error steps dialog
                    case PurchaseValidationResult.Unknown:
                    case PurchaseValidationResult.InvalidPayload:
                    case PurchaseValidationResult.InvalidCluster:
                    case PurchaseValidationResult.InvalidApp:
                        isShowError = true;
                        errorMessage += string.Format("{0}. {1}\n", errorCounter++, ValidationErrorMessage(purchase, result, false));
                        break;
                        
                    // → Error message
                    case PurchaseValidationResult.InvalidUser:
                        isInvalidUser = true;
                        break;
                }
            }
            if (isInvalidUser)
            {
                ProcessError(new FaultDto
                {
                    Code = (int) ErrorCode.PaymentInvalidUserCrossLogin
                });
            }

            if (isShowError)
            {
                ProcessError(new FaultDto
                {
                    Code = (int) ErrorCode.PaymentValidation
                }, errorMessage);
            }
            
            OnProductsChange.Enqueue();
        }

        private string ValidationErrorMessage(Purchase purchase, PurchaseValidationResult result, bool isClosed)
        {
            var iap = Products.Find(p => purchase.ProductId == p.ProductId);
            var productName = iap == null ? purchase.ProductId : iap.ReferenceName;
            return string.Format("{0} : {1}", productName, result) + (isClosed ? " (closed)" : string.Empty);
        }

        private static void ReportSuccessPurchase()
        {
            AppModel.Advertising.Report(EAdvertisingEvent.BecomeDepositor);
            AppModel.Advertising.Report(EAdvertisingEvent.Deposit);

            var credentials = AppModel.Settings.GameServer.Credentials;
            if (credentials != null && !string.IsNullOrEmpty(credentials.UserSocialId))
            {
                AppModel.Social.Facebook.TrackingManager.LogFirstPurchase(credentials.UserSocialId);
            }
        }
        #endregion

        private static string GetHash(string accountId)
        {
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                var hash = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(accountId));
                var sb = new System.Text.StringBuilder();

                foreach (var b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }

                return sb.ToString();
            }
        }
    }
}
