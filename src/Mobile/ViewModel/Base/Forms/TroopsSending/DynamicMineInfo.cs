using Assets.Core.Dependencies.ImageManager;
using Assets.Core.Model;
using Assets.Core.Model.Account.Collections;
using Assets.Core.Model.Battles;
using Assets.Core.Model.Battles.BattleSteps;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Logging;
using Assets.Core.Model.Database;
using Assets.Core.Model.Educative;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Locations.States;
using Assets.Core.Model.Gameplay.Locations.Templates;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Prices;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Reports;
using Assets.Core.Model.Gameplay.Reports.Types;
using Assets.Core.Model.Gameplay.Reports.Types.MarchReports;
using Assets.Core.Model.Gameplay.Trade;
using Assets.Core.Model.Gameplay.Trade.Offers;
using Assets.Core.Model.Gameplay.Trade.Offers.OffersSteps;
using Assets.Core.Model.Gameplay.Trade.Offers.OffersSteps.Results;
using Assets.Core.Model.Gameplay.Trade.Offers.OffersSteps.Results.Execution;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Units.Payloads;
using Assets.Core.Model.Gameplay.Units.UnitEffects.Definitions;
using Assets.Core.Model.Gameplay.Waves;
using Assets.Core.Model.Gameplay.WorldRestrictions;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Messages;
using Assets.Core.Model.Network.GameServer.Messages.Alliances;
using Assets.Core.Model.Network.GameServer.Messages.Analytics;
using Assets.Core.Model.Network.GameServer.Messages.Battles;
using Assets.Core.Model.Network.GameServer.Messages.Chat;
using Assets.Core.Model.Network.GameServer.Messages.Community;
using Assets.Core.Model.Network.GameServer.Messages.Locations;
using Assets.Core.Model.Network.GameServer.Messages.Locations.Common;
using Assets.Core.Model.Network.GameServer.Messages.Locations.Towers.Reinforce;
using Assets.Core.Model.Network.GameServer.Messages.Locations.Towers.Returns;
using Assets.Core.Model.Network.GameServer.Messages.Locations.Towers.Slots;
using Assets.Core.Model.Network.GameServer.Messages.Polyanka;
using Assets.Core.Model.Network.GameServer.Messages.Prices;
using Assets.Core.Model.Network.GameServer.Messages.Reports;
using Assets.Core.Model.Network.GameServer.Messages.Reports.March;
using Assets.Core.Model.Network.GameServer.Messages.Service;
using Assets.Core.Model.Network.GameServer.Messages.Trade;
using Assets.Core.Model.Network.GameServer.Messages.Troops;
using Assets.Core.Model.Network.GameServer.Messages.Units;
using Assets.Core.Model.Network.GameServer.Messages.Units.Network;
using Assets.Core.Model.Network.GameServer.Messages.Units.Network.Calculators;
using Assets.Core.Model.Network.GameServer.Messages.Units.Network.Description;
using Assets.Core.Model.Network.GameServer.Messages.Units.Network.Tests;
using Assets.Core.Model.Network.GameServer.Responses;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.ItemList;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.ViewModel.Common.TimeControlling;
using Assets.Core.ViewModel.Common.Tutorial;
using Assets.Core.ViewModel.Exhibition;
using Assets.Core.ViewModel.Friends;
using Assets.Core.ViewModel.Gameplay.Guides;
using Assets.Core.ViewModel.Gameplay.Map;
using Assets.Core.ViewModel.Gameplay.Missions;
using Assets.Core.ViewModel.Gameplay.Povs;
using Assets.Core.ViewModel.Gameplay.Reports;
using Assets.Core.ViewModel.Gameplay.Shop;
using Assets.Core.ViewModel.Gameplay.Squad;
using Assets.Core.ViewModel.Help;
using Assets.Core.ViewModel.Social.Alliances;
using Assets.Core.ViewModel.Social.Alliances.AllianceRating;
using Assets.Core.ViewModel.Social.Turnaments;
using Assets.Core.ViewModel.ToolBar;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Controls.TroopPresenter;
using Assets.Mobile.ViewModel.Base.Forms.Camp;
using Assets.Mobile.ViewModel.Base.Forms.Common;
using Assets.Mobile.ViewModel.Base.Forms.CommonControls;
using Assets.Mobile.ViewModel.Base.Forms.Dynamics.Assault;
using Assets.Mobile.ViewModel.Base.Forms.Dynamics.DynamicForms;
using Assets.Mobile.ViewModel.Base.Forms.Dynamics.DynamicMain;
using Assets.Mobile.ViewModel.Base.Forms.Dynamics.DynamicOccupation;
using Assets.Mobile.ViewModel.Base.Forms.Dynamics.Internal;
using Assets.Mobile.ViewModel.Base.Forms.Dynamics.Mine;
using Assets.Mobile.ViewModel.Base.Forms.Dynamics.Strongholds;
using Assets.Mobile.ViewModel.Base.Forms.LocationInfo;
using Assets.Mobile.ViewModel.Base.Forms.MasterHP;
using Assets.Mobile.ViewModel.Base.Forms.ReturnTroopFromBunker;
using Assets.Mobile.ViewModel.Base.Forms.ReturnTroopFromBunker.Contextes;
using Assets.Mobile.ViewModel.Base.Forms.ReturnTroopFromBunker.Contextes.Info;
using Assets.Mobile.ViewModel.Base.Forms.ReturnTroopFromBunker.Contextes.ReturnTroopFromBunker;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSelector;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Forms.TroopsTypeSelector.Contextes;
using Assets.Mobile.ViewModel.Base.Forms.Turnament;
using Assets.Mobile.ViewModel.Base.Forms.Turnament.Contextes;
using Assets.Mobile.ViewModel.Base.Forms.Turnament.Contextes.ReturnTroopFromBunker;
using Assets.Mobile.ViewModel.Base.Forms.Turnament.Contextes.Strongholds;
using Assets.Mobile.ViewModel.Base.Forms.Turnament.Contextes.TroopsSending;
using Assets.Mobile.ViewModel.Base.Forms.Turnament.Contextes.TroopsSending.TroopsTypeSelector;
using Assets.Mobile.ViewModel.Base.Forms.Turnament.Contextes.WorldBoss;
using Assets.Mobile.ViewModel.Base.Helpers.DynamicsHelpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Scripts.Model.Common.ChatCommands;
using Assets.Scripts.Model.Exhibition;
using Bridge;
using Core.Common.ContentLogic.ReadGuards;
using Core.Common.Model.ActionLogs;
using Core.Common.Model.ActionLogs.Arguments;
using LodeRunner.Game;

#pragma warning disable 109

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsSending
{
    /// <summary>
    /// Carries a mine target and the troops chosen for it into the sending form. Id and
    /// IsDynamicMine are fixed at construction and are not read again.
    /// </summary>
    public class DynamicMineInfo
    {
        public UserRef<Location> LocationRef;
        public LocationNote DynamicLocationNote;
        public TroopsSendingContext.FormStates FormState;
        
        public TroopsPayload SelectedSectorTroopsPayload;
        public Troops SelectedBunkerTroops;

        /// <summary>
        /// No target: Id stays 0, IsDynamicMine stays false, and the form opens in the Usual state.
        /// </summary>
        public DynamicMineInfo()
        {
            FormState = TroopsSendingContext.FormStates.Usual;
        }

        public DynamicMineInfo(UserRef<Location> locationRef, LocationNote locationNote, TroopsOrderId orderId) :
            this(locationRef, locationNote, GetState(orderId)) { }

        /// <summary>
        /// A note wins over the location ref. With neither, Id is 0 and the state is forced to
        /// Usual, whatever was passed in.
        /// </summary>
        public DynamicMineInfo(UserRef<Location> locationRef, LocationNote locationNote, 
            TroopsSendingContext.FormStates state = TroopsSendingContext.FormStates.FirstState)
        {
            if (locationNote != null)
            {
                Id = locationNote.Id;
                IsDynamicMine = locationNote.IsDynamicMine;
            }
            else if (!locationRef.IsNull)
            {
                // Opens its own read guard, so constructing with only a location ref reads user
                // state.
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    var location = locationRef.Get(user);
                    Id = location.Id;
                    IsDynamicMine = location.IsDinamicMine;
                }
            }
            else
            {
                Id = 0L;
                IsDynamicMine = false;
                state = TroopsSendingContext.FormStates.Usual;
            }

            LocationRef = locationRef;
            DynamicLocationNote = locationNote;
            FormState = state;
        }

        public long Id { get; private set; }

        /// <summary>
        /// Both selections are replaced together; a later call overwrites both.
        /// </summary>
        public void SaveTroops(TroopsPayload payload, Troops troops)
        {
            SelectedSectorTroopsPayload = payload;
            SelectedBunkerTroops = troops;
        }

        public bool IsDynamicMine { get; private set; }

        private static TroopsSendingContext.FormStates GetState(TroopsOrderId orderId)
        {
            // The enum is built from raw values, so reordering FormStates changes the state that
            // Occupation and other orders open in.
            return (TroopsSendingContext.FormStates) (orderId == TroopsOrderId.Occupation ? 1 : 0);
        }
    }
}
