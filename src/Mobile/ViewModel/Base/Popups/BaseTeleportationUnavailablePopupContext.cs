/*
 * Base for popups shown when a teleport cannot be used right away, typed by a state class derived
 * from BaseState. Set branches on State.InfoType: the item types show the black market item's name
 * and price, and the two time-limit types show a countdown. RefreshOnNormalized keeps that
 * countdown updated and closes the popup once no time is left. Click routes to the black market or
 * the map depending on the type. BuyAndUse checks the position or the alliance city permissions
 * and then asks for purchase confirmation; a confirmed purchase buys the item and, when the buy
 * command succeeds, runs the teleport through UseTeleport.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Model.Gameplay.Static;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// T is the concrete state class, so subclasses can add their own fields while this base reads
    /// InfoType and OnUseACTeleportAction.
    /// </summary>
    public abstract class BaseTeleportationUnavailablePopupContext<T>
        : PopupContextRefreshable<T> where T : BaseTeleportationUnavailablePopupContext<T>.BaseState
    {
      
        public readonly IntProperty TeleportInfoTypeId = new IntProperty();

        public readonly StringProperty NewMapPos = new StringProperty();
        public readonly StringProperty InfoText = new StringProperty();
        public readonly StringProperty Timer = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();
        public readonly StringProperty Caption = new StringProperty();
        public readonly ResourcesContext Resources = new ResourcesContext();
        public readonly StringProperty Name = new StringProperty();

        public readonly BoolProperty AvailablePurchasing = new BoolProperty();
        protected BaseTeleportationUnavailablePopupContext()
        {
        }


        /// <summary>
        /// Runs the actual teleport for every type other than alliance city, after the item has
        /// been bought.
        /// </summary>
        protected abstract void UseTeleportCmd();

        /// <summary>
        /// Returning true stops BuyAndUse before anything is bought; it is not called for alliance
        /// city teleports.
        /// </summary>
        protected abstract bool ValidateMapPos();

        protected override void Set()
        {
            // The base refreshable setup runs even when there is no state.
            base.Set();

            if (CurrentState == null)
            {
                return;
            }

            var type = CurrentState.InfoType;
            TeleportInfoTypeId.Set((int)type);
            InfoText.Set(TeleportHelper.GetTeleportItemPopupInfoText(type));
            ButtonText.Set(TeleportHelper.GetTeleportItemPopupButtonText(type));
            Caption.Set(TeleportHelper.GetTeleportItemPopupCaptionText(type));

            // Types not listed here get only the three texts above.
            switch (type)
            {
                case TeleportInfoType.ItemInfo:
                    SetInfoByItem(BlackMarketItemId.SectorTeleport);
                    break;
                case TeleportInfoType.AllianceCityTeleport:
                    SetInfoByItem(BlackMarketItemId.AllianceCityTeleport);
                    break;
                case TeleportInfoType.RandomTeleportTimeLimit:
                case TeleportInfoType.DirectedTeleportTimeLimit:
                    using (var user = AppModel.ReadUser())
                    {
                        SetTeleportationAvailabilityTimer(user);
                    }
                    break;
            }
        }

        /// <summary>
        /// An unknown item id turns purchasing off and leaves Name and Resources as they were.
        /// Otherwise purchasing depends on whether the item has a price.
        /// </summary>
        private void SetInfoByItem(BlackMarketItemId itemId)
        {
            var itemType = StaticData.Current.BlackMarketData.GetType((int)itemId);
            if (itemType == null)
            {
                AvailablePurchasing.Set(false);
                return;
            }

            AvailablePurchasing.Set(itemType.HasPrice);
            Name.Set(itemType.Name);
            Resources.Set(itemType.GetPrice());
        }

        protected override void Subscribe(UserReadGuard user)
        {
            if (CurrentState == null)
            {
                return;
            }

            switch (CurrentState.InfoType)
            {
                case TeleportInfoType.RandomTeleportTimeLimit:
                case TeleportInfoType.DirectedTeleportTimeLimit:
                    // Only the time-limit types subscribe to normalized refreshes, so only their
                    // timer is updated by RefreshOnNormalized.
                    Subscriber.EnableOnNormalized();
                    break;
            }
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            SetTeleportationAvailabilityTimer(user);
        }

        private void SetTeleportationAvailabilityTimer(UserReadGuard user)
        {
            var timeToNextTeleportation = TeleportHelper.GetTimeToNextTeleportation(user, CurrentState.InfoType);

            // A missing value or a negative remainder closes the popup instead of showing a timer.
            // For example, 90 seconds left shows a timer, -1 second closes the popup, and exactly
            // 0 still shows a timer.
            if (timeToNextTeleportation == null || timeToNextTeleportation.Value.TotalSeconds < 0)
            {
                ClosePopup();
                return;
            }


            Timer.Set(
                FormatHelper.GetDateTimeString(
                    timeToNextTeleportation.Value, 
                    DateFormatModes.Full, 
                    false, 
                    false, 
                    false, 
                    false));
        }

        public void Click()
        {
            if (CurrentState == null)
            {
                return;
            }

            // ItemInfo opens the black market on the teleports category, and
            // RandomTeleportResultInfo closes forms and opens the map. Every type then closes this
            // popup.
            switch (CurrentState.InfoType)
            {
                case TeleportInfoType.ItemInfo:
                    AppViewModel.Forms.Open(
                        FormType.BlackMarketForm,
                        new BlackMarketBaseContext.State(Categories.Teleports));
                    break;
                case TeleportInfoType.RandomTeleportResultInfo:
                    AppViewModel.Forms.Close();
                    AppViewModel<MainSceneManager>.Impl.OpenMap();
                    break;
            }

            ClosePopup();
        }

        private void UseTeleport(IGameCmd cmd)
        {
            // Alliance city teleports invoke the callback from state, if one is set; every other
            // type calls UseTeleportCmd.
            if (CurrentState.InfoType == TeleportInfoType.AllianceCityTeleport)
            {
                if (CurrentState.OnUseACTeleportAction!=null)
                {
                    CurrentState.OnUseACTeleportAction();
                }
            }
            else
            {
                UseTeleportCmd();
            }
            
        }

        /// <summary>
        /// Alliance city teleports skip the position check but need city permissions; without them,
        /// a message is shown and the popup closes with nothing bought. Every other path that gets
        /// past the checks closes this popup and opens purchase confirmation with the price held in
        /// Resources.
        /// </summary>
        public void BuyAndUse()
        {
            var isAC = CurrentState.InfoType == TeleportInfoType.AllianceCityTeleport;
            if (!isAC && ValidateMapPos())
            {
                return;
            }

            if (CurrentState.InfoType == TeleportInfoType.AllianceCityTeleport)
            {
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    if (!user.Alliance.City.HasCityPermissions())
                    {
                        AppViewModel.Dialogs.OpenMessageBox(
                            Localizer.Instance.Localize("popups-allianceCityTeleportPopupContext-permissionsAlert"), 
                            DialogResult.Ok);

                        ClosePopup();
                        return;
                    }
                }
            }

            // Resources holds whatever SetInfoByItem last set for this popup, and that is the
            // price the confirmation shows.
            ClosePopup();
            AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup,
                new MiniBankPurchaseConfirmationContext.State(Resources.Resources, OnOkAction));
        }

        private void OnOkAction()
        {
            // Alliance city teleports buy the alliance city item; every other type buys the sector
            // teleport item.
            var cmd = new BuyBlackMarketItemCmd(
                CurrentState.InfoType == TeleportInfoType.AllianceCityTeleport
                    ? (int)BlackMarketItemId.AllianceCityTeleport
                    : (int)BlackMarketItemId.SectorTeleport);

            cmd.IfOk(UseTeleport).Execute();
        }

        public override void ClosePopup()
        {
            Close(true);
        }
        
        /// <summary>
        /// InfoType picks the popup's content; OnUseACTeleportAction is read only for alliance city
        /// teleports.
        /// </summary>
        public class BaseState
        {
            public TeleportInfoType InfoType;

            public Action OnUseACTeleportAction;
         
            public BaseState()
            {
            }

            public BaseState(TeleportInfoType type)
            {
                InfoType = type;
            }

            /// <summary>
            /// Passing an action always makes the state an alliance city teleport.
            /// </summary>
            public BaseState(Action onUseACTeleportAction)
            {
                OnUseACTeleportAction = onUseACTeleportAction;
                InfoType = TeleportInfoType.AllianceCityTeleport;
            }
        }
    }
}
