using System;
using System.Collections.Generic;
using System.Linq;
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
using Assets.Mobile.ViewModel.Base.Controls;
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

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsInfo
{
    /// <summary>
    /// Attack, defence, intelligence, count and power figures for one set of troops. The three Set
    /// overloads all end in the dictionary overload.
    /// </summary>
    public class TroopsInfoParametersContext : SimpleContext
    {
        public readonly LongProperty Attack = new LongProperty();
        public readonly LongProperty Defense = new LongProperty();
        public readonly LongProperty Intelligence = new LongProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly LongProperty TroopsAmount = new LongProperty();
        public readonly StringProperty TotalPower = new StringProperty();
        public readonly StringProperty AttackString = new StringProperty();
        public readonly StringProperty DefenseString = new StringProperty();
        public readonly StringProperty IntelligenceString = new StringProperty();

        /// <summary>
        /// A null unit list returns early and leaves every property at its previous value.
        /// </summary>
        public void Set(UserReadGuard user, IEnumerable<Unit> units, TroopsFilterCategories troopsPlaceType,
            TroopsOwnerType ownerType)
        {
            if (units == null) return;
            var troops = TroopsHelper.UnitsToTroops(units);
            var unitsCount = troops?.CountByType;
            Set(user, unitsCount, troopsPlaceType, ownerType);
        }

        /// <summary>
        /// Uses the troops the filter selects for this user.
        /// </summary>
        public void Set(UserReadGuard user, TroopsFilterCategories troopsPlaceType,
            TroopsFilterHelper.FilterSettings filterSettings, TroopsOwnerType ownerType)
        {
            var troops =
                TroopsFilterHelper.GetFilteredTroops(user, troopsPlaceType, filterSettings);

            Set(user, troops, troopsPlaceType, ownerType);
        }

        /// <summary>
        /// troops holds counts in the shape CountByType produces. emitterRef is passed through to
        /// the parameter calculation unchanged.
        /// </summary>
        public void Set(UserReadGuard user, Dictionary<int, long> troops, TroopsFilterCategories troopsPlaceType,
            TroopsOwnerType ownerType, UserRef<Location> emitterRef = default(UserRef<Location>))
        {
            // A null result falls back to an empty TroopsInfo, so the properties are still
            // overwritten.
            var troopsInfo =
                TroopsParametersHelper.GetTroopsInfo(user, troops, troopsPlaceType, ownerType == TroopsOwnerType.Own,
                    emitterRef) ?? new TroopsParametersHelper.TroopsInfo();
            // AwayFromZero turns 2.5 into 3 and -2.5 into -3. The default rounding would give 2
            // and -2.
            var attackValue = (long) Math.Round(troopsInfo.Attack, MidpointRounding.AwayFromZero);
            var defenceValue = (long) Math.Round(troopsInfo.Defence, MidpointRounding.AwayFromZero);
            var intelligenceValue = (long) Math.Round(troopsInfo.Intelligence, MidpointRounding.AwayFromZero);

            Attack.Set(attackValue);
            Defense.Set(defenceValue);
            Intelligence.Set(intelligenceValue);
            TroopsAmount.Set(troopsInfo.Count);

            // TotalPower is empty when there is no maximum. Otherwise power is rounded up, so
            // power 12.2 with a maximum of 50 shows "13/50".
            var possibleMaxPower = TroopsHelper.GetMaxHideTroopsPower(user);
            var userPower = user.Troops.GetPureTroopsPower(troops, false);
            TotalPower.Set(!possibleMaxPower.HasValue ? string.Empty : $"{Math.Ceiling(userPower)}/{possibleMaxPower.Value}");
            // A zero value shows an empty string instead of "0". The numeric properties still hold
            // 0.
            AttackString.Set(attackValue == 0 ? string.Empty : FormatHelper.FormatNumber(attackValue, 1000));
            DefenseString.Set(defenceValue == 0 ? string.Empty : FormatHelper.FormatNumber(defenceValue, 1000));
            IntelligenceString.Set(intelligenceValue == 0 ? string.Empty : FormatHelper.FormatNumber(intelligenceValue, 1000));
		}
	}
}
