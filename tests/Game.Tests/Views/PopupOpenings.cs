using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Gifts;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.Model.Gameplay.Map;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Base.Popups.BuyAndUseItemPopup;

namespace Game.Tests.Views
{
    /// <summary>
    /// Popups that their openers give a state or open through the alerts' manager, made as they
    /// make it from the signed-in user's data.
    /// </summary>
    public sealed class PopupOpenings : IScreenStates
    {
        public IEnumerable<ScreenOpening> Openings
        {
            get
            {
                // AutoOpenBluelightPopupQuery.
                yield return Popup(PopupType.BlueLightPopup, () => new BlueLightPopupContext.State());
                // ShieldEffectContext.OnUseShield.
                yield return Popup(PopupType.BuyAndUseItemPopup, () => BuyAndUseItemParamsBuilder.Build(EffectTypeId.UserFullProtection));
                // ResourcesCapacityHelper, for a reward of money as large as the warehouses hold, with no warehouse to offer.
                yield return Popup(PopupType.CapacityAlertPopup, () =>
                {
                    using (var user = AppModel.ReadUser())
                        return new CapacityAlertPopupContext.State { ShowOk = true, ResourcesWillLost = new Resources { Money = user.Resources.Raw.Money }, SetChoice = value => { } };
                });
                // FacebookHelper.OnConnectFinished, when the account belongs to another player.
                yield return Popup(PopupType.ConfirmFacebookAccountPopup, () => new ConfirmAccountPopupContextState
                {
                    Type = Assets.Core.ViewModel.Common.Contextes.States.AccountType.Facebook,
                    SocialUserId = AuthManager.CreateSocialId(AppModel.UserNotes.Get().First(n => n.Id != AppModel.UserId).Id)
                });
                // UpgradeObjectContext, for a first deposit pack that gives construction workers.
                yield return new ScreenOpening
                {
                    Screen = PopupType.ConstructionWorkerPopup,
                    State = () =>
                    {
                        using (var user = AppModel.ReadUser())
                        {
                            var state = user.Quests.GetFirstDepositStates().First(s => s.TimeDeadline.HasValue && user.Quests.GetBonuses(user.Quests[s.QuestId], s).ConstructionWorkers > 0);
                            return new ConstructionWorkerPopupContext.State { TimeDeadLine = state.TimeDeadline.Value, AggressivePackState = new UserRef<QuestState>(user, state) };
                        }
                    },
                    Manager = () => AppViewModel.Alerts
                };
                // TournamentHelper.ValidateAllianceCityActions, for an alliance city in its cooloff.
                yield return Popup(PopupType.CooloffAlertPopup, () => AppModel.LocationNotes[9001]);
                // GiftCodeContext.OnApplyClick, once the server took the gift code: the last opened dynamic gift quest.
                yield return Popup(PopupType.GiftRewardPopup, () =>
                {
                    new GiftApplyCodeCmd("MILITARY-GIFT").Execute();
                    for (var frame = 0; frame < 300 && Gift() == null; frame++)
                        Program.RunFrames(1, null, 30);
                    return new GiftRewardPopupContext.State { QuestState = Gift() };
                });
                // The map's items' OpenMenu.
                yield return Popup(PopupType.GlobalMapLocationMenuPopup, () => OnTheMap(map => AppModel.LocationNotes.Get(n => n.IsMine && !n.IsDynamicMine).First()));
                yield return Popup(PopupType.GlobalMapDynamicLocationMenuPopup, () => OnTheMap(map => AppModel.LocationNotes.Get(n => n.IsDynamicMine).First()));
                yield return Popup(PopupType.GlobalMapTowerMenuPopup, () => OnTheMap(map => AppModel.LocationNotes[3001]));
                // BaseGlobalMapUnitContext.OpenMenu, for the user's moving unit.
                yield return Popup(PopupType.GlobalMapUnitMenuPopup, () => OnTheMap(map => map.Units.Contexts.First()));
                yield return Popup(PopupType.GlobalMapSectorMenuPopup, () => AppModel.UserNotes.Get().First(n => n.Id != AppModel.UserId));
                // MilitaryInventoryItemInfoContext, for the powdering of an artifact.
                yield return Popup(PopupType.InventoryActionConfirmationPopup, () =>
                {
                    // The context is internal to the program: its state is made by name.
                    var state = System.Activator.CreateInstance(typeof(BlueLightPopupContext).Assembly.GetType("Assets.Mobile.ViewModel.Base.Popups.InventoryActionConfirmationPopupContext+State"));
                    using (var user = AppModel.ReadUser())
                        state.GetType().GetField("ItemId").SetValue(state, user.Inventory.Items.First().Id);
                    state.GetType().GetField("IsPowdering").SetValue(state, true);
                    state.GetType().GetField("OnActionFinished").SetValue(state, (System.Action)(() => { }));
                    return state;
                });
                // StoryMapItemContext.OnClick, for the next level-up mission.
                yield return Popup(PopupType.LevelUpMissionPopup, () =>
                {
                    using (var user = AppModel.ReadUser())
                    {
                        var level = user.Raids.MaxWonLevel + 1;
                        return new LevelUpMissionContext.State
                        {
                            Level = level,
                            ItemState = user.Raids.Locations.Any(l => l.Level == level) ? StoryMapItemContext.MapItemState.Opened : StoryMapItemContext.MapItemState.Unavailable
                        };
                    }
                });
                // DrawingContext.OnBuy, for a part of a technology's drawing.
                yield return Popup(PopupType.ResourceSpecifiedPurchaseConfirmationPopup, () => new ResourceSpecifiedPurchaseConfirmationContext.State
                {
                    Text = Localizer.Instance.Localize("popup-techInfo-buyDrawingDescription"),
                    Resources = StaticData.Current.SceneObjectTypes.First(t => t.DrawingInfo != null).DrawingInfo.PricePerPart,
                    OnClick = () => { }
                });
                // GlobalMapSectorContext.OpenMenu, for a free sector where the user moved the map.
                yield return Popup(PopupType.GlobalMapTeleportPopup, () => new GlobalMapTeleportPopupContext.State
                {
                    Note = OnTheMap(map =>
                    {
                        map.SetRect(new MapRectStruct(new MapPosStruct(160, 160), 30));
                        for (var frame = 0; frame < 300 && !map.Sectors.Contexts.Any(s => s.User.UserId == 1004); frame++)
                            Program.RunFrames(1, null, 30);
                        return AppModel.UserNotes[1004];
                    })
                });
                // GlobalMapExternalBuildingContext.OpenMenu, for another player's external building.
                yield return Popup(PopupType.GlobalMapExternalBuildingMenuPopup, () => OnTheMap(map => AppModel.UserNotes.Get().Where(n => n.Id != AppModel.UserId && n.ExternalSlots != null).SelectMany(n => n.ExternalSlots).First()));
                // AllianceCityInfoTabContext, when the alliance lacks cash.
                yield return Popup(PopupType.PurchaseAllianceCashPopup, () =>
                {
                    // The city's form loads the city as it opens.
                    using (var user = AppModel.EditUser())
                        user.Alliance.City.LoadCity();
                    for (var frame = 0; frame < 300 && CityLevel() == 0; frame++)
                        Program.RunFrames(1, null, 30);
                    return new PurchaseAllianceCashPopupContext.State { CanUpgrade = false };
                });
            }
        }

        /// <summary>
        /// Opens the main scene's map around the user as the user does, and takes an item of it.
        /// </summary>
        private static T OnTheMap<T>(System.Func<BaseGlobalMapContext, T> item)
        {
            var scene = AppViewModel<MainSceneManager>.Impl;
            scene.OpenMap();
            var map = scene.Context.GlobalMap;
            map.SetRect(new MapRectStruct(map.CurrentPosition.Value, 30));
            for (var frame = 0; frame < 300 && (map.Locations.Count < 2 || map.TowerLocations.Count < 1 || map.Units.Count < 1); frame++)
                Program.RunFrames(1, null, 30);
            return item(map);
        }

        private static QuestState Gift()
        {
            using (var user = AppModel.ReadUser())
                return user.Quests.OpenedStates.LastOrDefault(s => user.Quests.IsDynamicGift(s));
        }

        private static int CityLevel()
        {
            using (var user = AppModel.ReadUser())
                return user.Alliance.City.Level;
        }

        private static ScreenOpening Popup(PopupType screen, System.Func<object> state)
        {
            return new ScreenOpening { Screen = screen, State = state };
        }
    }
}
