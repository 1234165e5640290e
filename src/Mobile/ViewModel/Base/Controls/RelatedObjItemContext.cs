/*
 * Drives one row in a list of related or required objects: a player-level requirement, a support
 * group unit with its bonus, a bare object type, or a required building, technology, troop or
 * achievement. Each Set overload fills the bound properties for its case. The State overload
 * either routes to the level overload or fills the required-object branches, and for a building or
 * technology it stores a reference that RefreshOnNormalized polls to keep the in-progress and
 * free-boost flags current. The open handlers read Type and that reference to pick which form to
 * show, and OnOpenBoostForm uses the reference to run, choose or buy a boost.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Forms.Bunker;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.Quests;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Mobile.ViewModel.Base.Forms.ScientificCenter;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    /// <summary>
    /// Each settable interface maps to one Set overload below; properties written by an earlier
    /// call keep their values unless the next overload overwrites them.
    /// </summary>
    public class RelatedObjItemContext : RefreshableContext, ISettableContext<long>, ISettableContext<SceneObjectType>, 
            ISettableContext<RelatedObjItemContext.SupportGroupUnitState>,
            ISettableContext2<RelatedObjItemContext.State>
    {
        /// <summary>
        /// Input for the user-aware Set; a non-null RequiredLevel takes precedence, and
        /// RequiredObject is then not read.
        /// </summary>
        public class State
        {
            public RequiredObject RequiredObject;
            public bool ShowSeparator;
            public long? RequiredLevel;
        }

        /// <summary>
        /// Input for Set(SupportGroupUnitState), which forwards both fields to Set(SceneObjectType,
        /// double).
        /// </summary>
        public class SupportGroupUnitState
        {
            public SceneObjectType SupportGroupUnitType;
            public double Bonus;
        }

        /// <summary>
        /// Level of the required object, stored by the State overload and passed to
        /// ShowRequiredBuilding when the row is opened in info mode.
        /// </summary>
        private int _requiredLevel;
        public readonly Property<SceneObjectType> Type = new Property<SceneObjectType>();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty TroopKindId = new IntProperty();
        public readonly IntProperty TroopIconIndex = new IntProperty();
        public readonly IntProperty GroupId = new IntProperty();
        public readonly StringProperty ObjectTypeName = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty SimpleName = new StringProperty();
        public readonly StringProperty Level = new StringProperty();
        public readonly IntProperty LevelValue = new IntProperty();
        public readonly BoolProperty Animation = new BoolProperty();
        public readonly BoolProperty ShowAvatar = new BoolProperty();
        public readonly BoolProperty LevelVisibility = new BoolProperty();
        public readonly BoolProperty NameVisibility = new BoolProperty();
        public readonly BoolProperty ButtonVisibility = new BoolProperty();
        public readonly BoolProperty SceneObjectInProgress = new BoolProperty();
        public readonly BoolProperty FreeBoostAvailable = new BoolProperty();
        public readonly BoolProperty SeparatorVisibility = new BoolProperty();
        public readonly StringProperty GroupBonus = new StringProperty();

        /// <summary>
        /// Set while a building boost command is starting and cleared when a boost command finishes
        /// or, for technologies, is cancelled or fails; while true, OnOpenBoostForm returns at
        /// once.
        /// </summary>
        public bool _freeBoostinited;

        /// <summary>
        /// Reference to the user's building or technology for the current requirement; reset at the
        /// start of each State-based Set and read by the refresh, boost and open-form paths.
        /// </summary>
        private UserRef<SceneObject> _requiredSceneObjectRef = default(UserRef<SceneObject>);

        /// <summary>
        /// Raised by OnOpenRequired after its form has been opened.
        /// </summary>
        public event Action OnOpenRequiredCallback;

        /// <summary>
        /// Shows a player-level requirement: the level label is visible, the open button hidden,
        /// both names emptied and the avatar switched off.
        /// </summary>
        public void Set(long level)
        {
            GroupId.Set((int) SceneObjectGroup.Unknow);
            LevelVisibility.Set(true);
            ButtonVisibility.Set(false);

            Name.Set(string.Empty);
            SimpleName.Set(string.Empty);
            Level.SetLocalizedValue("controls-requiredPlayerLevel-requiredLevel", level);

            NameVisibility.Set(false);
            ShowAvatar.Set(false);
        }

        public void Set(SupportGroupUnitState value)
        {
            Set(value.SupportGroupUnitType, value.Bonus);
        }

        /// <summary>
        /// Fills the row for a support group unit; a null type returns without touching any
        /// property.
        /// </summary>
        public void Set(SceneObjectType type, double bonus)
        {
            if (type == null)
            {
                return;
            }

            TroopKindId.Set((int)type.TroopsInfo.KindId);
            TroopIconIndex.Set((int) TroopsItemHelper.GetTroopType(type.Id));

            Type.Set(type);
            TypeId.Set(type.Id);

            GroupId.Set((int) SceneObjectGroup.Site);
            Name.Set(type.Name);
            SimpleName.Set(type.Name);

            GroupBonus.Set(bonus);

            NameVisibility.Set(true);
            ShowAvatar.Set(true);
        }

        /// <summary>
        /// A null type clears type, names and bonus and hides the level; the button, name and
        /// avatar visibility keep their previous values.
        /// </summary>
        public void Set(SceneObjectType sceneObjectType)
        {
            if (sceneObjectType == null)
            {
                Type.Set(null);
                TypeId.Set(0);
                Name.Set(null);
                SimpleName.Set(null);
                LevelVisibility.Set(false);
                GroupBonus.Set(0);
                return;
            }

            Type.Set(sceneObjectType);
            TypeId.Set(sceneObjectType.Id);

            ButtonVisibility.Set(true);

            // Only buildings and technologies get a formatted Name here; other types keep whatever
            // Name held before.
            if (sceneObjectType.IsBuilding)
            {
                Name.Set(BuildingFormatHelper.GetFormatedBuildingString(sceneObjectType));
            }
            else if (sceneObjectType.IsTechnology)
            {
                Name.SetLocalizedValue("forms-techInfo-technology", sceneObjectType.Name);
            }

            TroopIconIndex.Set((int) TroopsItemHelper.GetTroopType(sceneObjectType.Id));

            SimpleName.Set(sceneObjectType.Name);
            GroupId.Set((int) QuestItemHelper.GetGeneralTypeId(sceneObjectType));

            NameVisibility.Set(true);
            ShowAvatar.Set(true);
        }

        public void Set(UserReadGuard user, State state)
        {
            SeparatorVisibility.Set(state.ShowSeparator);

            // Cleared first so a reference from the previous requirement cannot survive into this
            // one, including on the early returns below.
            _requiredSceneObjectRef.Reset();

            // A level requirement replaces the object requirement entirely.
            if (state.RequiredLevel != null)
            {
                Set((long)state.RequiredLevel);
                return;
            }

            var requiredObjectType = state.RequiredObject.RequiredType;

            // Only SceneObject and Achievement are handled; any other RequiredType leaves the row
            // as it was apart from the separator and the cleared reference.
            switch (requiredObjectType)
            {
                case RequiredType.SceneObject:
                {
                    var objectType = StaticData.GetObjectType(state.RequiredObject.TypeId);

                    // Unknown type ids return here, after the separator has been set and the
                    // reference cleared.
                    if (objectType == null)
                    {
                        return;
                    }

                        if (objectType.IsBuilding)
                        {
                            // The first building of this type that is in progress, or null when
                            // none is; null makes SceneObjectInProgress false and SetBoostData
                            // then leaves the boost flag alone.
                            var sceneObject = user.Sector.GetBuildingsByType(objectType.Id).FirstOrDefault(b => b.InProgress);
                            _requiredSceneObjectRef.Set(user, sceneObject);

                            SceneObjectInProgress.Set(sceneObject != null);
                            SetBoostData(sceneObject);
                            GroupId.Set((int) SceneObjectGroup.Building);
                            Name.Set(BuildingFormatHelper.GetFormatedBuildingString(objectType));
                            ObjectTypeName.SetLocalizedValue(BuildingFormatHelper.GetBuildingStringKey(objectType), string.Empty);
                            Level.Set(Localizer.Instance.Localize("controls-requiredObject-buildingLevel", state.RequiredObject.Level));
                        }
                        else if (objectType.IsTechnology)
                        {
                            // The technology can be null here, which the in-progress check below
                            // allows for.
                            var technology = user.Technologies[objectType.Id];
                            _requiredSceneObjectRef.Set(user, technology);

                            SceneObjectInProgress.Set(technology != null && technology.InProgress);
                            SetBoostData(technology);
                            GroupId.Set((int) SceneObjectGroup.Technology);
                            Name.SetLocalizedValue("forms-techInfo-technology", objectType.Name);
                            ObjectTypeName.SetLocalizedValue("forms-techInfo-technology", string.Empty);
                            Level.Set(Localizer.Instance.Localize("controls-requiredObject-buildingLevel", state.RequiredObject.Level));
                        }
                        else if (objectType.IsTroop)
                        {
                            TroopIconIndex.Set((int)TroopsItemHelper.GetTroopType(objectType.Id));
                            GroupId.Set((int) SceneObjectGroup.Site);
                            Name.Set(objectType.Name);
                            ObjectTypeName.Set(string.Empty);
                        }
                        else
                        {
                            Name.Set(objectType.Name);
                            ObjectTypeName.Set(string.Empty);
                        }

                    // These steps run for every scene-object kind, so troops and other types also
                    // get a preview level, the avatar and an open button, while the level text
                    // stays hidden.
                    LevelValue.Set(BuildingFormatHelper.GetBuildingPreviewLevel(
                                       objectType, state.RequiredObject.Level));
                    Animation.Set(AppModel.Settings.AnimationEnabled == SettingState.Enabled);
                    _requiredLevel = state.RequiredObject.Level;
                    Type.Set(objectType);
                    TypeId.Set(state.RequiredObject.TypeId);
                    ButtonVisibility.Set(true);
                    NameVisibility.Set(true);
                    LevelVisibility.Set(false);
                    ShowAvatar.Set(true);
                    SimpleName.Set(objectType.Name);
                    break;
                }

                // Achievements only set group and name; type, level and button properties are not
                // updated for them.
                case RequiredType.Achievement:
                {
                    GroupId.Set((int) SceneObjectGroup.Achievement);
                    Name.SetLocalizedValue("forms-buildingInfo-requiredAchievement");
                    NameVisibility.Set(true);
                    break;
                }
            }
        }

        /// <summary>
        /// Turns on normalized refreshes only for an object still in progress and computes
        /// free-boost availability from its remaining time: 3 minutes left against a
        /// FreeBoostMinutes of 5 gives true, and an unknown remaining time gives false.
        /// </summary>
        private void SetBoostData(SceneObject so)
        {
            if (so != null && so.InProgress)
            {
                Subscriber.EnableOnNormalized();
                FreeBoostAvailable.Set(so.ConstructionInfo.LeftTime != null &&
                    so.ConstructionInfo.LeftTime.Value.TotalMinutes <= StaticData.Current.FreeBoostMinutes);
            }
        }

        /// <summary>
        /// Polls the tracked object on each normalized refresh and switches refreshes off once
        /// there is no reference or the object is no longer in progress, so finished rows stop
        /// polling.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            if (_requiredSceneObjectRef.IsNull)
            {
                Subscriber.DisableOnNormalized();
                return;
            }

            var so = _requiredSceneObjectRef.Get(user);
            SceneObjectInProgress.Set(so.InProgress);
            FreeBoostAvailable.Set(so.ConstructionInfo.LeftTime != null &&
                    so.ConstructionInfo.LeftTime.Value.TotalMinutes <= StaticData.Current.FreeBoostMinutes);

            if (!SceneObjectInProgress)
            {
                Subscriber.DisableOnNormalized();
            }
        }

        /// <summary>
        /// Opens in info mode, which for ordinary buildings means the shortened building view at
        /// the required level.
        /// </summary>
        public void OnOpenRelated()
        {
            OpenForm(true);
        }

        /// <summary>
        /// Opens in full mode and then notifies listeners of OnOpenRequiredCallback.
        /// </summary>
        public void OnOpenRequired()
        { 
            OpenForm(false);

            if (OnOpenRequiredCallback != null)
            {
                OnOpenRequiredCallback();
            }
        }

        /// <summary>
        /// Applies a boost to the tracked object: a free boost runs at once; otherwise the player
        /// either picks from owned boost items in the boost form or is asked to pay the instant
        /// price.
        /// </summary>
        public void OnOpenBoostForm()
        {
            if (_freeBoostinited)
            {
                return;
            }

            // Chooses the command from GroupId, so any group other than Building is treated as a
            // technology.
            Action command = () =>
                {
                    if (GroupId == (int) SceneObjectGroup.Building)
                    {
                        new BuyBuildingBoostCmd(_requiredSceneObjectRef).IfStarting(cmd => _freeBoostinited = true)
                            .IfFinished(cmd => _freeBoostinited = false).Execute();
                    }
                    else
                    {
                        new BuyTechnologyBoostCmd(_requiredSceneObjectRef).IfCancelledOrError(cmd => _freeBoostinited = false)
                            .IfFinished(cmd => _freeBoostinited = false).Execute();
                    }
                };

            if (FreeBoostAvailable)
            {
                command.Invoke();
            }
            else
            {
                // Stays null when the player owns a boost item with a positive duration, which
                // sends them to the boost form to choose one.
                Resources boostPrice = null;

                using (var user = AppModel.ReadUser())
                {
                    var itemsExists = BlackMarketItemsProvider.ItemsByType(BlackMarketItemTypeId.BoostItems).Any(item =>
                                                                                    item.BoostData.TimeSeconds > 0
                                                                                    && user.BlackMarket.GetItemsCount(item.Id) > 0);
                    if (!itemsExists)
                    {
                        boostPrice = user.Shop.GetInstantObjectBoostPrice(_requiredSceneObjectRef.Get(user), false);
                    }
                }

                // A null price from either path opens the boost form; a price goes through
                // purchase validation, which runs the command only on confirmation.
                if (boostPrice == null)
                {
                    AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(_requiredSceneObjectRef));
                }
                else
                {
                    MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
                        {
                            Price = boostPrice,
                            OnOkCallback = command
                        });
                }
            }
        }

        /// <summary>
        /// Non-building types open their generic info form; a few building type ids open their own
        /// form on its info tab, and every other building goes to ShowRequiredBuilding with the
        /// stored required level.
        /// </summary>
        private void OpenForm(bool infoMode)
        {
            if (Type.Value == null)
            {
                return;
            }

            if (!Type.Value.IsBuilding)
            {
                AppViewModel.Forms.OpenObjectInfo(Type.Value);
                return;
            }

            switch (Type.Value.Id)
            {
                case 150:
                    AppViewModel.Forms.Open(FormType.BunkerForm, new BunkerContext.State
                        {TabToOpen = BunkerContext.Tab.BuildingInfo});
                    break;
                case 138:
                    AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.BuildingInfo));
                    break;
                case 101:
                    AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State
                        {TabToOpen = EmbassyContext.Tab.BuildingInfo});
                    break;
                case 127:
                    AppViewModel.Forms.Open(FormType.ScientificCenterForm,
                                            new ScientificCenterContext.State
                                                {
                                                    ScrollTop = true,
                                                    TabToOpen = ScientificCenterContext.Tab.Info
                                                });
                    break;
                case 110:
                    AppViewModel.Forms.Open(FormType.CommandCenter, new CommandCenterContext.State());
                    break;

                default:
                    ShowRequiredBuilding(Type, infoMode, _requiredLevel);
                    break;
            }
        }

        /// <summary>
        /// Builds the building-info state. Info mode shows a shortened view of the given type at
        /// reqLevel. Otherwise the tracked reference wins; failing that, the user's highest-level
        /// building of that type is shown, and if the user has none, the type is shown unbuilt at
        /// the slot from GetTargetSlot.
        /// </summary>
        public void ShowRequiredBuilding(SceneObjectType lockedBuilding, bool infoMode = false, int reqLevel = 0)
        {
            BuildingInfoContext.State state;

            if (!infoMode)
            {
                if (lockedBuilding == null)
                {
                    return;
                }

                if (!_requiredSceneObjectRef.IsNull)
                {
                    state = new BuildingInfoContext.State(_requiredSceneObjectRef);
                }
                else
                {
                    SceneObject sceneObject;
                    int? targetSlot;
                    UserRef<SceneObject> sceneObjectRef;

                    // The read guard is released before the form opens; only the reference, the
                    // building and the slot are carried out of the block.
                    using (var user = AppModel.ReadUser())
                    {
                        sceneObject = user.Sector.GetBuildingWithMaxLevel(lockedBuilding.Id);
                        sceneObjectRef = new UserRef<SceneObject>(user, sceneObject);
                        targetSlot = user.Sector.GetTargetSlot(lockedBuilding.Id);
                    }

                    state = sceneObject == null
                                ? new BuildingInfoContext.State(lockedBuilding, targetSlot)
                                : new BuildingInfoContext.State(sceneObjectRef);
                }
            }
            else
            {
                state = new BuildingInfoContext.State(lockedBuilding, BuildingInfoTabContext.Mode.Shortened, reqLevel);
            }

            AppViewModel.Forms.Open(FormType.BuildingInfoForm, state);
        }
    }
}
