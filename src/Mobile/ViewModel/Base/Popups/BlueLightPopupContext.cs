/*
 * Shows the prize of a bluelight bonus chest and lets the player open it. Refresh takes one of two
 * routes: without FromBlackMarket it reads the user's first obtained bonus, remembers its event,
 * item id and owned count, and removes the bonus through a command; with FromBlackMarket it shows
 * the given item as already opened and removes that bonus only if it is still listed. Both routes
 * then fill name, chest type and prize list from static black market data. CloseCallback receives
 * true when the player leaves for the inventory and false on other closes.
 */
using System;
using System.Linq;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Bluelight.Commands;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Core.Model.Gameplay.Bluelight.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class BlueLightPopupContext : PopupContextRefreshable<BlueLightPopupContext.State>
    {
        #region Fields to view

        public readonly ContextList<TrophyItemRegularContext> Content = new ContextList<TrophyItemRegularContext>();
        public readonly BoolProperty Opened = new BoolProperty();
        public readonly BoolProperty ShowOpenButton = new BoolProperty();
        public readonly BoolProperty ShowBlackMarketButton = new BoolProperty();
        public readonly IntProperty ChestType = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();

        #endregion

        #region Stuffs

        /// <summary>
        /// Event id of the bonus state picked in Refresh; set only on the non black market route.
        /// </summary>
        private long? _stateId;
        private BlackMarketItemId _bonusId;
        /// <summary>
        /// Blocks a second activation while one command is still running; reset when the command
        /// finishes, whatever its result.
        /// </summary>
        private bool _openingInProgress;
        /// <summary>
        /// Owned count of _bonusId; OnOpenChest does nothing while it is 0 or less, and only the
        /// non black market route updates it.
        /// </summary>
        private int _count;

        #endregion

        #region Setup

        protected override void Refresh(UserReadGuard user)
        {
            ShowOpenButton.Set(!CurrentState.FromBlackMarket);
            ButtonText.Set(Localizer.Instance.Localize(CurrentState.FromBlackMarket ? "global-app_ok" : "global-app_cancel"));

            BlackMarketItem data;
            var bonuses = user.Bluelight.States.FirstOrDefault();
            if (!CurrentState.FromBlackMarket)
            {
                // With no obtained bonus there is nothing to show: the method returns before name,
                // chest type or content are set.
                if (bonuses == null || bonuses.ObtainedBonusIds.Count == 0) return;
                _stateId = bonuses.EventId;
                _bonusId = (BlackMarketItemId)bonuses.ObtainedBonusIds[0];
                _count = user.BlackMarket.GetItemsCount((int) _bonusId);

                data = StaticData.Current.BlackMarketData.GetType(bonuses.ObtainedBonusIds[0]);
                // The bonus is removed from the state as soon as it is shown, before the prize
                // data is checked.
                new RemoveBlueLightBonusCmd(_stateId.Value, _bonusId).Execute();
            }
            else
            {
                Opened.Set(true);
                if (bonuses != null && bonuses.ObtainedBonusIds != null && bonuses.ObtainedBonusIds.Contains(CurrentState.BlackMarketItemId))
                    new RemoveBlueLightBonusCmd(bonuses.EventId, (BlackMarketItemId) CurrentState.BlackMarketItemId).Execute();

                data = StaticData.Current.BlackMarketData.GetType(CurrentState.BlackMarketItemId);
            }

            if (data == null || data.BluelightBonusData == null || data.BluelightBonusData.Prize == null) return;

            // Chest type is the item id minus 12000, so id 12003 gives 3.
            ChestType.Set(data.Id - 12000);
            Name.Set(data.Name);
            Content.Set(user, TrophiesHelper.GetTrophyItemContexts(user, data.BluelightBonusData.Prize));
        }

        public override void OnClosed()
        {
            // Reports false for any close that leaves the callback set, such as OnClose.
            if (CurrentState != null && CurrentState.CloseCallback != null)
                CurrentState.CloseCallback(false);
        }

        #endregion

        #region Flow

        public void OnClose()
        {
            Close(true);
        }

        public void OnOpenChest()
        {
            if (_count <= 0 || _openingInProgress) return;
            _openingInProgress = true;

            // Activates the remembered item; only on success does the view switch to the opened
            // state with the black market button shown.
            new ActivateBlackMarketItemCmd((int) _bonusId, false)
                .IfOk(cmd =>
                {
                    Opened.Set(true);
                    ShowBlackMarketButton.Set(true);
                    ShowOpenButton.Set(false);
                })
                .IfFinished(cmd => _openingInProgress = false)
                .Execute();
        }

        public void OnOpenBlackmarket()
        {
            var callback = CurrentState != null ? CurrentState.CloseCallback : null;
            if (CurrentState != null) CurrentState.CloseCallback = null;
            Close(true);
            // True tells the caller the player moved on to the item inventory. The callback was
            // cleared before Close, so OnClosed does not also report false.
            if (callback != null)
                callback(true);

            // After closing, the item inventory opens on the misc items category.
            AppViewModel.Forms.Open(FormType.MyItemsForm, new MyItemsBaseContext.State
            {
                Category = Categories.MiscItems
            });
        }

        #endregion

        public class State
        {
            public bool FromBlackMarket;
            public int BlackMarketItemId;
            public Action<bool> CloseCallback;
        }
    }
}
