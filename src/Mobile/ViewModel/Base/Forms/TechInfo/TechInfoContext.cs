/*
 * Backs a technology info form. It reads one technology scene object from the user model, fills
 * bindable properties for its level, bonuses, requirements, drawings, price, progress and boost
 * options, and handles the buy, boost and cancel buttons. Refresh runs the full SetTechInfo pass,
 * while RefreshOnNormalized only updates progress, resources and price. Order inside SetTechInfo
 * matters: SetSpecificData sets a flag that SetUpgradeData reads, and SetDependedData sets
 * IsDeveloping before SetPriceData picks its labels. Subscribe records the starting level, so a
 * later level change closes the form or returns to the previous one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Forms.TechInfo
{
    public class TechInfoContext : FormContext<TechInfoContext.State>
    {
        /// <summary>
        /// Localization key for the per-hour production text; its single argument is the amount.
        /// </summary>
        private const string PerHour = "forms-userInfo-perHour";

        /// <summary>
        /// Whether construction was running on the last SetProgress call. Refresh resets it to
        /// false, so the first progress pass after a refresh always recaptures the progress bar
        /// start values.
        /// </summary>
        protected bool _wasInProgress;
        /// <summary>
        /// Guards the free boost path in OnBoostClick so that repeated taps send only one boost
        /// command until it finishes, is cancelled or fails.
        /// </summary>
        protected bool _isBoostProcessInProgress;
        /// <summary>
        /// Level captured in Subscribe; SetTechInfo compares against it to detect a finished
        /// research or upgrade.
        /// </summary>
        protected int _lastLevel;
        /// <summary>
        /// Set by SetSpecificData for the army limit and dynamic mine technologies; SetUpgradeData
        /// reads it to hide the generic bonus block, which those types replace with their own
        /// table.
        /// </summary>
        protected bool _forceDisableDependedBlock;

        public readonly StringProperty Level = new StringProperty();
        public readonly IntProperty TechId = new IntProperty();
        public readonly StringProperty CommonDescription = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly BoolProperty IsUpgrade = new BoolProperty();
        public readonly BoolProperty UpgradeOrDevelopingLabel = new BoolProperty();
        public readonly BoolProperty IsUpgradable = new BoolProperty();
        public readonly StringProperty CurrentBonus = new StringProperty();
        public readonly StringProperty NextBonus = new StringProperty();
        public readonly RelatedObjItemContext DependedUnit = new RelatedObjItemContext();
        public readonly BoolProperty ShowDepended = new BoolProperty();
        public readonly BoolProperty ShowCancel = new BoolProperty(true);
        public readonly BoolProperty IsDeveloping = new BoolProperty();
        public readonly ContextList<RelatedObjItemContext> DependedItems = new ContextList<RelatedObjItemContext>();
        public readonly BoolProperty IsAvailable = new BoolProperty();
        public readonly VariableContext<TechnologySaleInfoContext> SaleInfo = new VariableContext<TechnologySaleInfoContext>();
        public readonly BoolProperty ProgressVisibility = new BoolProperty(false);
        public readonly StringProperty DevelopTime = new StringProperty();
        public readonly IntProperty BoostCost = new IntProperty();
        public readonly BoolProperty FreeBoost = new BoolProperty();
        public readonly BoolProperty ForceBoost = new BoolProperty();
        public readonly BoolProperty ShowDuration = new BoolProperty();
        public readonly StringProperty BoostText = new StringProperty();
        public readonly StringProperty ExperienceString = new StringProperty();
        public readonly StringProperty TimeString = new StringProperty();
        public readonly BoolProperty ShowNextBonus = new BoolProperty();
        public readonly FloatProperty LeftTime = new FloatProperty();
        public readonly FloatProperty StartValue = new FloatProperty();
        public readonly BoolProperty IsRequirementsBlockAvailable = new BoolProperty();
        public readonly ContextList<RelatedObjItemContext> RequiredObjects = new ContextList<RelatedObjItemContext>();
        public readonly BoolProperty IsDrawingsBlockAvailable = new BoolProperty();
        public readonly StringProperty DrawingsCount = new StringProperty();
        public readonly Collection<DrawingContext> Drawings = new Collection<DrawingContext>();
        public readonly StringProperty DrawingInfo = new StringProperty();
        public readonly BoolProperty IsDeveloped = new BoolProperty();
        public readonly BoolProperty IsSpecific = new BoolProperty();
        public readonly StringProperty SpecificDescription = new StringProperty();
        public readonly StringProperty SpecificPropertyName = new StringProperty();
        public readonly ContextList<TechInfoSpecificTableItemContext> SpecificTableItems = new ContextList<TechInfoSpecificTableItemContext>();
        public readonly BoolProperty ShowDynamicMineInfo = new BoolProperty();
        public readonly BoolProperty ShowBlackCrystalsDescription = new BoolProperty();
        public readonly StringProperty BlackCrystalsDescription = new StringProperty();

        #region State

        /// <summary>
        /// Navigation state passed when opening the form. Every constructor ends up holding a
        /// UserRef to the technology's scene object, plus the flag that decides whether finishing
        /// returns to the previous form.
        /// </summary>
        public class State
        {
            public UserRef<SceneObject> SceneObjectRef;
            public bool OpenPreviousAfterResearch = false;

            public State() { }

            public State(UserRef<SceneObject> soRef, bool openPrevAfterResearch = false)
            {
                SceneObjectRef = soRef;
                OpenPreviousAfterResearch = openPrevAfterResearch;
            }

            public State(UserReadGuard user, SceneObject so, bool openPrevAfterResearch = false) : this(new UserRef<SceneObject>(user, so), openPrevAfterResearch)
            { }

            public State(UserReadGuard user, SceneObjectType type, bool openPrevAfterResearch = false) : this(new UserRef<SceneObject>(user, user.Technologies[type.Id]), openPrevAfterResearch)
            { }

            /// <summary>
            /// Opens its own user read guard and disposes it before returning; the technology is
            /// looked up by type id in the user's Technologies collection.
            /// </summary>
            public State(int sceneObjectTypeId, bool openPrevAfterResearch = false)
            {
                using(var user = AppModel.ReadUserOrUseCurrent())
                {
                    var so = user.Technologies[sceneObjectTypeId];
                    SceneObjectRef = new UserRef<SceneObject>(user, so);
                    OpenPreviousAfterResearch = openPrevAfterResearch;
                }
            }

            public State(SceneObjectType type, bool openPrevAfterResearch = false) : this(type.Id, openPrevAfterResearch)
            { }
        }

        /// <summary>
        /// Besides subscribing, this stores the current level into _lastLevel, which becomes the
        /// baseline SetTechInfo uses to decide that the research step has ended.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            var so = CurrentState.SceneObjectRef.Get(user);
            _lastLevel = so.Level;
            Subscriber.EnableOnNormalized(user);
            Subscriber.Enable(so.Buyable.OnChanged);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnConstructionStarted);
            // The drawing filters read TechId when an event fires, not now, so they match the
            // drawing of whatever technology SetCommonData last wrote into TechId.
            Subscriber.Enable(user.Drawings.OnAdded, o => o.TypeId == StaticData.GetDrawingId(TechId));
            Subscriber.Enable(user.Drawings.OnRemoved, o => o.TypeId == StaticData.GetDrawingId(TechId));
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnLevelChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Refreshing needs static data for level infos, drawings and caravan capacity, so it
            // fails fast if the app is active without it.
            if(AppModel.IsActive && StaticData.Current == null)
            {
                throw new InvalidOperationException("Cannot init TechInfo without StaticData");
            }

            if(CurrentState == null)
            {
                throw new InvalidOperationException("CurrentState is null");
            }

            // Clearing this flag makes the SetProgress call inside SetTechInfo reset the progress
            // values whenever construction is running.
            _wasInProgress = false;
            // SaleInfo must exist before SetPriceData and SetResourcesData write into
            // SaleInfo.Value further down the pass.
            SetSaleInfo();
            SetTechInfo(user, CurrentState.SceneObjectRef.Get(user));
        }

        /// <summary>
        /// Lighter pass run on normalization ticks: it updates only the time-dependent parts
        /// (progress and remaining time) and the resource and price parts that change as resources
        /// accumulate. Level-dependent texts are left as the last full refresh set them.
        /// </summary>
        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            var so = CurrentState.SceneObjectRef.Get(user);
            SetProgress(user, so);
            SetResourcesData(user, so);
            SetPriceData(user, so);
        }

        /// <summary>
        /// Called once the technology level differs from the level seen at subscribe time, either
        /// returning to the form that opened this one or closing it.
        /// </summary>
        protected void OnFinish()
        {
            if(CurrentState.OpenPreviousAfterResearch)
            {
                AppViewModel.Forms.OpenPrevious();
            }
            else
            {
                AppViewModel.Forms.Close();
            }
        }

        #endregion

        /// <summary>
        /// Drops the previous technology's drawings and related object lists so a refresh never
        /// shows stale entries.
        /// </summary>
        protected void Clear()
        {
            Drawings.Set(null);
            DependedItems.Clear();
            RequiredObjects.Clear();
        }

        /// <summary>
        /// Full rebuild of every block for one scene object. A null object leaves the form cleared
        /// and returns. The call order below is load-bearing, because later steps read properties
        /// set by earlier ones.
        /// </summary>
        protected virtual void SetTechInfo(UserReadGuard user, SceneObject so)
        {
            Clear();
            if(so == null)
            {
                return;
            }

            // A level change since Subscribe means the research or upgrade completed while the
            // form was open, so the form is left. The remaining setters still run against the
            // current object.
            if(so.Level != _lastLevel)
            {
                OnFinish();
            }

            TitleText.SetLocalizedValue("forms-techInfo-technology", so.Type.Name);
            SetProgress(user, so);
            SetBoostData(user, so);
            SetCommonData(so);
            IsDeveloped.Set(GetIsDeveloped(so));

            // Must precede SetUpgradeData, which reads the _forceDisableDependedBlock flag set
            // here.
            SetSpecificData(so);
            SetUpgradeData(so);
            // Must precede SetPriceData, which chooses research or upgrade texts from the
            // IsDeveloping value set here.
            SetDependedData(user, so);
            SetRequiredObjects(user, so);
            SetPriceData(user, so);
            SetDrawingsData(user, so);
            SetBlackCrystalsInfo(so);

            // Until the user's mail holds the first scroll report, opening this form counts toward
            // the client-completed adviser quest.
            if(!MailHelper.ContainsFirstScrollReport(user))
            {
                QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenAdviser, 4);
            }
        }

        protected void SetBlackCrystalsInfo(SceneObject so)
        {
            // The block shows only when the technology's price includes black crystals; a missing
            // SaleableInfo or Price counts as no black crystals.
            ShowBlackCrystalsDescription.Set(so.SaleableInfo != null && so.SaleableInfo.Price != null && so.SaleableInfo.Price.BlackCrystals > 0);
            // The description is localized once and then kept across refreshes, because it does
            // not depend on the level.
            if(ShowBlackCrystalsDescription && string.IsNullOrEmpty(BlackCrystalsDescription.Value))
            {
                BlackCrystalsDescription.SetLocalizedValue("forms-techInfo-blackCrystalsDescription");
            }
        }

        /// <summary>
        /// Fully researched means the current level has reached the maximum. For example, Level 5
        /// with MaxLevel 5 gives true.
        /// </summary>
        protected bool GetIsDeveloped(SceneObject so)
        {
            return so.Level == so.MaxLevel;
        }

        protected virtual void SetCommonData(SceneObject so)
        {
            Level.SetLocalizedValue("forms-techInfo-level", so.Level, so.MaxLevel);
            TechId.Set(so.Type.Id);
            // Before the first level (Level 0 or lower) the bonus description is shown; from level
            // 1 on, the upgrade description is shown.
            CommonDescription.Set(so.Level <= 0 ? so.Type.TechnologyInfo.BonusDescription : so.Type.TechnologyInfo.UpgradeDescription);
            Description.Set(so.Type.Description);
        }

        /// <summary>
        /// Builds the current/next comparison table for three technology types: army count limits,
        /// army size limits and dynamic mine mining speed. Any other type leaves the table
        /// untouched and only clears the two flags. A missing level info, for example at level 0 or
        /// beyond the last level, shows as 0 in that column.
        /// </summary>
        private void SetSpecificData(SceneObject so)
        {
            var lz = Localizer.Instance;

            var isDriveLimits = so.TypeId == (int)TechnologyTypeId.NumberOfArmies || so.TypeId == (int)TechnologyTypeId.ArmySize;
            var isMovingAssetSaving = so.TypeId == (int)TechnologyTypeId.TechIdDynamicMinesMiningSpeed;
            // These types show their own table, so the generic bonus block in SetUpgradeData is
            // switched off for them.
            _forceDisableDependedBlock = isDriveLimits || isMovingAssetSaving;
            IsSpecific.Set(isDriveLimits);
            ShowDynamicMineInfo.Set(isMovingAssetSaving);

            // Level info for the current level and for the next one. Either can be null, and every
            // row below checks both separately.
            var currentLevelInfo = so.Type.TechnologyInfo.GetLevelInfo(so.Level);
            var nextLevelInfo = so.Type.TechnologyInfo.GetLevelInfo(so.NextLevel);

            switch(so.TypeId)
            {
                case (int)TechnologyTypeId.NumberOfArmies:
                    SpecificDescription.SetLocalizedValue("forms-techInfo-specific-count-description");
                    SpecificPropertyName.SetLocalizedValue("forms-techInfo-specific-count");
                    // One row per unit kind (attacks, caravans, recon), each pairing the current
                    // and next level's count limit.
                    SpecificTableItems.Set(new List<TechInfoSpecificTableItemContext.State>
                    {
                        new TechInfoSpecificTableItemContext.State
                        {
                            PropertyName = lz.Localize("forms-techInfo-specific-count-forUnits"),
                            Current = currentLevelInfo == null ? 0 : currentLevelInfo.UnitCountLimitBonus.AttackCount,
                            Next = nextLevelInfo == null ? 0 : nextLevelInfo.UnitCountLimitBonus.AttackCount,
                        },
                        new TechInfoSpecificTableItemContext.State
                        {
                            PropertyName = lz.Localize("forms-techInfo-specific-count-forCaravans"),
                            Current = currentLevelInfo == null ? 0 : currentLevelInfo.UnitCountLimitBonus.CaravansCount,
                            Next = nextLevelInfo == null ? 0 : nextLevelInfo.UnitCountLimitBonus.CaravansCount,
                        },
                        new TechInfoSpecificTableItemContext.State
                        {
                            PropertyName = lz.Localize("forms-techInfo-specific-count-forRecon"),
                            Current = currentLevelInfo == null ? 0 : currentLevelInfo.UnitCountLimitBonus.ReconCount,
                            Next = nextLevelInfo == null ? 0 : nextLevelInfo.UnitCountLimitBonus.ReconCount,
                        },
                    });
                    break;

                case (int)TechnologyTypeId.ArmySize:
                    SpecificDescription.SetLocalizedValue("forms-techInfo-specific-orderSize-description");
                    SpecificPropertyName.SetLocalizedValue("forms-techInfo-specific-orderSize");
                    // Built as a mutable list because later rows depend on a feature flag and on
                    // the number of emitter limits.
                    var tableItems = new List<TechInfoSpecificTableItemContext.State>
                    {
                        new TechInfoSpecificTableItemContext.State
                        {
                            PropertyName = lz.Localize("forms-techInfo-specific-orderSize-forSector"),
                            Current = currentLevelInfo == null ? 0 : currentLevelInfo.ArmySizeLimitBonus.SingleLimit,
                            Next = nextLevelInfo == null ? 0 : nextLevelInfo.ArmySizeLimitBonus.SingleLimit,
                        },
                        new TechInfoSpecificTableItemContext.State
                        {
                            PropertyName = lz.Localize("forms-techInfo-specific-orderSize-forLocation"),
                            Current = currentLevelInfo == null ? 0 : currentLevelInfo.ArmySizeLimitBonus.SingleLimit,
                            Next = nextLevelInfo == null ? 0 : nextLevelInfo.ArmySizeLimitBonus.SingleLimit,
                        },
                        new TechInfoSpecificTableItemContext.State
                        {
                            PropertyName = lz.Localize("forms-techInfo-specific-orderSize-forLocationCooperative"),
                            Current = currentLevelInfo == null ? 0 : currentLevelInfo.ArmySizeLimitBonus.CooperativeMineLimit,
                            Next = nextLevelInfo == null ? 0 : nextLevelInfo.ArmySizeLimitBonus.CooperativeMineLimit,
                        }
                    };
                    // The dynamic mine row is added only when the dynamic mines feature is enabled
                    // in the app settings.
                    if(AppModel.Settings.Features.DynamicMines.Enabled)
                    {
                        tableItems.Add(new TechInfoSpecificTableItemContext.State
                        {
                            PropertyName = lz.Localize("forms-techInfo-specific-dynamicMine"),
                            Current = currentLevelInfo == null ? 0 : currentLevelInfo.ArmySizeLimitBonus.SingleLimit,
                            Next = nextLevelInfo == null ? 0 : nextLevelInfo.ArmySizeLimitBonus.SingleLimit,
                        });
                    }

                    // The number of emitter rows comes from whichever level info exists,
                    // preferring the current one. At level 0 the next level's emitter list decides
                    // the row count.
                    var armySizeLimitBonus = currentLevelInfo ?? nextLevelInfo;
                    if(armySizeLimitBonus != null)
                    {
                        // One row per emitter limit, numbered from 1: the element at index 0
                        // becomes row "1". Both columns index into their own level's list with the
                        // same position.
                        tableItems.AddRange(armySizeLimitBonus.ArmySizeLimitBonus.EmitterLimits.Select((t, i) => new TechInfoSpecificTableItemContext.State
                        {
                            PropertyName = lz.Localize("forms-techInfo-specific-orderSize-forEmitters", i + 1),
                            Current = currentLevelInfo == null ? 0 : currentLevelInfo.ArmySizeLimitBonus.EmitterLimits[i],
                            Next = nextLevelInfo == null ? 0 : nextLevelInfo.ArmySizeLimitBonus.EmitterLimits[i],
                        }));
                    }

                    // The alliance city row always comes last, after any emitter rows.
                    tableItems.Add(new TechInfoSpecificTableItemContext.State
                    {
                        PropertyName = lz.Localize("forms-techInfo-specific-orderSize-forAllianceCity"),
                        Current = currentLevelInfo == null ? 0 : currentLevelInfo.ArmySizeLimitBonus.AllianceCityLimit,
                        Next = nextLevelInfo == null ? 0 : nextLevelInfo.ArmySizeLimitBonus.AllianceCityLimit,
                    });
                    SpecificTableItems.Set(tableItems);
                    break;

                case (int)TechnologyTypeId.TechIdDynamicMinesMiningSpeed:
                    SpecificPropertyName.SetLocalizedValue("forms-techInfo-specific-dynamicMine-resources");
                    SpecificDescription.SetLocalizedValue("forms-techInfo-specific-dynamicMine-description");
                    // Three rows for uranium, biochips and gold money, in that order. Hourly
                    // speeds are cast to int for display, so a fractional rate such as 12.7 shows
                    // as 12. These rows set no property name.
                    SpecificTableItems.Set(new List<TechInfoSpecificTableItemContext.State>
                    {
                        new TechInfoSpecificTableItemContext.State
                        {
                            Current = currentLevelInfo == null ? 0 : (int) currentLevelInfo.DynamicResourceMiningSpeedPerHour.Uranium,
                            Next = nextLevelInfo == null ? 0 : (int) nextLevelInfo.DynamicResourceMiningSpeedPerHour.Uranium,
                        },
                        new TechInfoSpecificTableItemContext.State
                        {
                            Current = currentLevelInfo == null ? 0 : (int) currentLevelInfo.DynamicResourceMiningSpeedPerHour.Biochips,
                            Next = nextLevelInfo == null ? 0 : (int) nextLevelInfo.DynamicResourceMiningSpeedPerHour.Biochips,
                        },
                        new TechInfoSpecificTableItemContext.State
                        {
                            Current = currentLevelInfo == null ? 0 : (int) currentLevelInfo.DynamicResourceMiningSpeedPerHour.GoldMoney,
                            Next = nextLevelInfo == null ? 0 : (int) nextLevelInfo.DynamicResourceMiningSpeedPerHour.GoldMoney,
                        }
                    });
                    break;
            }
        }

        /// <summary>
        /// Fills the current/next bonus texts and the dependent unit shown for an already
        /// researched technology. The bonus block appears only for level 1 and above, for types not
        /// handled by SetSpecificData, and when level info exists for the current level.
        /// </summary>
        protected virtual void SetUpgradeData(SceneObject so)
        {
            var isResearching = so.Level > 0;
            UpgradeOrDevelopingLabel.Set(isResearching);

            var levelInfo = so.Type.TechnologyInfo.GetLevelInfo(so.Level);
            var nextLevelInfo = so.Type.TechnologyInfo.GetLevelInfo(so.NextLevel);
            IsUpgrade.Set(isResearching && !_forceDisableDependedBlock && levelInfo != null);
            // The next bonus column is filled only while a higher level remains. At max level,
            // next stays null and SetBonuses leaves NextBonus as it was.
            ShowNextBonus.Set(so.MaxLevel > so.Level);

            if(IsUpgrade)
            {
                if(levelInfo != null)
                {
                    // Each case below chooses the values and an optional format string. A null
                    // value means that bonus text is not written.
                    object current = null, next = null;
                    string format = null;

                    switch(so.TypeId)
                    {
                        case (int)TechnologyTypeId.CreditsProduction:
                        case (int)TechnologyTypeId.UraniumProduction:
                        case (int)TechnologyTypeId.TitaniumProduction:
                        {
                            // Production technologies show a localized per-hour amount using a
                            // single resource value picked by GetAny from the hourly bonus.
                            current = levelInfo.ResourceProductionBonusPerHour == null ? null : Localizer.Instance.Localize(PerHour, levelInfo.ResourceProductionBonusPerHour.GetAny());
                            if(ShowNextBonus && nextLevelInfo != null)
                            {
                                next = nextLevelInfo.ResourceProductionBonusPerHour == null ? null : Localizer.Instance.Localize(PerHour, nextLevelInfo.ResourceProductionBonusPerHour.GetAny());
                            }
                            break;
                        }

                        case (int)TechnologyTypeId.DailyQuestsResources:
                        {
                            // Stored as a fraction and shown as a percentage. For example, 0.15
                            // becomes 15 and is formatted as "15%".
                            current = levelInfo.DailyQuestsResourceBonuses * 100;
                            next = ShowNextBonus && nextLevelInfo != null ? nextLevelInfo.DailyQuestsResourceBonuses * 100 : (double?) null;
                            format = "{0}%";
                            break;
                        }

                        case (int)TechnologyTypeId.DailyQuestsGemDropRate:
                        {
                            current = levelInfo.DailyQuestsGemDropRate * 100;
                            next = ShowNextBonus && nextLevelInfo != null ? nextLevelInfo.DailyQuestsGemDropRate * 100 : (double?) null;
                            format = "{0}%";
                            break;
                        }

                        case (int)TechnologyTypeId.HeroItemsBreakingTimeInfantry:
                        case (int)TechnologyTypeId.HeroItemsBreakingTimeArmored:
                        case (int)TechnologyTypeId.HeroItemsBreakingTimeArtillery:
                        case (int)TechnologyTypeId.HeroItemsBreakingTimeAir:
                        {
                            // The bonus maps hold an entry per kind, and the first non-zero value
                            // is shown. The zero check after FirstOrDefault leaves current null
                            // when every entry is zero.
                            if(levelInfo.InventoryPowderSpeedBonus != null)
                            {
                                var currentKv = levelInfo.InventoryPowderSpeedBonus.FirstOrDefault(kv => Math.Abs(kv.Value) > 0);
                                if(Math.Abs(currentKv.Value) > 0)
                                {
                                    current = currentKv.Value;
                                }
                            }

                            if(ShowNextBonus && nextLevelInfo != null && nextLevelInfo.InventoryPowderSpeedBonus != null)
                            {
                                var nextKv = nextLevelInfo.InventoryPowderSpeedBonus.FirstOrDefault(kv => Math.Abs(kv.Value) > 0);
                                if(Math.Abs(nextKv.Value) > 0)
                                {
                                    next = nextKv.Value;
                                }
                            }

                            // Breaking time bonuses are shown with a leading minus, as a
                            // reduction. A value of 10 displays as "- 10%".
                            format = "- {0}%";
                            break;
                        }

                        case (int)TechnologyTypeId.HeroItemsDustBonusInfantry:
                        case (int)TechnologyTypeId.HeroItemsDustBonusArmored:
                        case (int)TechnologyTypeId.HeroItemsDustBonusArtillery:
                        case (int)TechnologyTypeId.HeroItemsDustBonusAir:
                        {
                            if(levelInfo.InventoryDustBonus != null)
                            {
                                var currentKv = levelInfo.InventoryDustBonus.FirstOrDefault(kv => Math.Abs(kv.Value) > 0);
                                if(Math.Abs(currentKv.Value) > 0)
                                {
                                    current = currentKv.Value;
                                }
                            }

                            if(ShowNextBonus && nextLevelInfo != null && nextLevelInfo.InventoryDustBonus != null)
                            {
                                var nextKv = nextLevelInfo.InventoryDustBonus.FirstOrDefault(kv => Math.Abs(kv.Value) > 0);
                                if(Math.Abs(nextKv.Value) > 0)
                                {
                                    next = nextKv.Value;
                                }
                            }

                            format = "{0}%";
                            break;
                        }

                        case (int)TechnologyTypeId.TradeGate:
                        {
                            // Shown as base caravan capacity from static data plus the level's
                            // percent, with no format. For example, a base of 100 and a percent of
                            // 20 shows 120.
                            current = levelInfo.CaravanCapacityPercent.HasValue ? (object) (StaticData.Current.CaravanCapacity + levelInfo.CaravanCapacityPercent.Value) : null;
                            if(ShowNextBonus && nextLevelInfo != null)
                            {
                                next = nextLevelInfo.CaravanCapacityPercent.HasValue ? (object) (StaticData.Current.CaravanCapacity + nextLevelInfo.CaravanCapacityPercent.Value) : null;
                            }
                            break;
                        }

                        case (int)TechnologyTypeId.ChamberOfCommerce:
                        {
                            // Caravan speed is shown relative to 100 percent. A level value of 25
                            // displays as "125%".
                            current = levelInfo.CaravanSpeed.HasValue ? (object) (levelInfo.CaravanSpeed.Value + 100) : null;
                            if(ShowNextBonus && nextLevelInfo != null)
                            {
                                next = nextLevelInfo.CaravanSpeed.HasValue ? (object) (nextLevelInfo.CaravanSpeed.Value + 100) : null;
                            }
                            format = "{0}%";
                            break;
                        }

                        default:
                        {
                            // The default treats the technology as a troop bonus. Unlike the cases
                            // above, a bonus map with no non-zero entry shows 0 instead of leaving
                            // the text unset.
                            if(levelInfo.TroopsBonus != null)
                            {
                                var currentKv = levelInfo.TroopsBonus.FirstOrDefault(kv => Math.Abs(kv.Value) > 0);
                                current = Math.Abs(currentKv.Value) > 0 ? currentKv.Value : 0;
                            }
                            if(ShowNextBonus && nextLevelInfo != null && nextLevelInfo.TroopsBonus != null)
                            {
                                var nextKv = nextLevelInfo.TroopsBonus.FirstOrDefault(kv => Math.Abs(kv.Value) > 0);
                                next = Math.Abs(nextKv.Value) > 0 ? nextKv.Value : 0;
                            }
                            format = "{0}%";
                            break;
                        }
                    }
                    SetBonuses(current, next, format);
                }

                // Shows the first troop that depends on this technology at the current level, if
                // any exists.
                var dependentTroops = StaticData.GetDependentTroops(so.Type, so.Level).ToList();
                if(dependentTroops.Count > 0)
                {
                    DependedUnit.Set(dependentTroops[0]);
                    ShowDepended.Set(true);
                }
                else
                {
                    ShowDepended.Set(false);
                }
            }
        }

        /// <summary>
        /// Writes the bonus texts. With no format, the value's ToString is used; otherwise the
        /// format is applied with the value. Null arguments skip their property, so CurrentBonus
        /// and NextBonus keep their previous text.
        /// </summary>
        private void SetBonuses(object current, object next = null, string format = null)
        {
            var action = string.IsNullOrEmpty(format) ? (Action<StringProperty, object>) ((p, o) => p.Set(o.ToString())) : (p, o) => p.SetFormat(format, o);

            if(current != null)
            {
                action(CurrentBonus, current);
            }
            if(next != null)
            {
                action(NextBonus, next);
            }
        }

        /// <summary>
        /// The requirements block is shown only when at least one item is listed.
        /// </summary>
        protected void SetRequiredObjects(UserReadGuard user, SceneObject so)
        {
            RequiredObjects.Set(user, GetRequieredObjects(user, so));
            IsRequirementsBlockAvailable.Set(RequiredObjects.Count > 0);
        }

        /// <summary>
        /// Lazily yields what still blocks research. The user level entry comes first, when the
        /// user level is too low, followed by each missing object. Drawings for this technology and
        /// black market pack items are skipped, because the drawings block and
        /// CheckConstructionAvailability handle them.
        /// </summary>
        private IEnumerable<RelatedObjItemContext.State> GetRequieredObjects(UserReadGuard user, SceneObject so)
        {
            if(!IsLevelEnough(user, so))
            {
                yield return new RelatedObjItemContext.State
                {
                    RequiredLevel = so.SaleableInfo.RequiredUserLevel.Value
                };
            }

            if(so.Buyable.MissingObjects == null)
            {
                yield break;
            }

            foreach(var requiredObject in so.Buyable.MissingObjects)
            {
                if(StaticData.IsDrawingForTechnology(requiredObject.TypeId, so.TypeId) || requiredObject.RequiredType == RequiredType.BlackMarketPackItem)
                {
                    continue;
                }

                yield return new RelatedObjItemContext.State
                {
                    RequiredObject = requiredObject,
                    ShowSeparator = false
                };
            }
        }

        /// <summary>
        /// Passes when there is no sale info, no required level, or the user's experience level is
        /// at least the required one. For example, a required level of 10 with user level 10
        /// passes.
        /// </summary>
        private bool IsLevelEnough(UserReadGuard user, SceneObject so)
        {
            return so.SaleableInfo == null || !so.SaleableInfo.RequiredUserLevel.HasValue || so.SaleableInfo.RequiredUserLevel.Value <= user.Experience.Level;
        }

        /// <summary>
        /// A technology can be researched when nothing blocks it except upgrade packs, it is not at
        /// max level, no construction has started, and the user level is enough. Only then are
        /// experience, time, price and buy status filled in.
        /// </summary>
        protected void SetPriceData(UserReadGuard user, SceneObject so)
        {
            IsAvailable.Set(IsEmptyRequirments(so.Buyable.MissingObjects) && !GetIsDeveloped(so) && !so.ConstructionInfo.ConstructionStartTime.HasValue && IsLevelEnough(user, so));

            if(IsAvailable)
            {
                // The experience points come from the user model for this object. The construction
                // time is the ticks reported for the object, shown as a short duration.
                SaleInfo.Value.Experience.Set(user.Experience.GetPoints(so, true));
                SaleInfo.Value.ConstructionSeconds.Set(FormatHelper.GetDateTimeString(TimeSpan.FromTicks(user.ConstructionData.GetConstructionTicks(so, 0)),
                                                                                      DateFormatModes.Short, false, false, false, false));
                // Research or upgrade wording depends on IsDeveloping, which SetDependedData set
                // earlier in the same pass.
                ExperienceString.SetLocalizedValue(IsDeveloping ? "forms-techInfo-researchExperience" : "forms-techInfo-upgradeExperience");
                TimeString.SetLocalizedValue(IsDeveloping ? "forms-techInfo-researchTime" : "forms-techInfo-upgradeTime");
                SetResourcesData(user, so);
                SetBuyStatus(so);
            }
        }

        /// <summary>
        /// True for null, for an empty sequence, or when every missing object is one of the two
        /// technology upgrade black market packs. Those packs do not make the technology
        /// unavailable here; they are handled by a popup when buying.
        /// </summary>
        private static bool IsEmptyRequirments(IEnumerable<RequiredObject> missingObjects)
        {
            return missingObjects == null || missingObjects.All(o => o.RequiredType == RequiredType.BlackMarketPackItem && (o.TypeId == (int) BlackMarketPackType.UpgradeTechnology1 || o.TypeId == (int) BlackMarketPackType.UpgradeTechnology2));
        }

        /// <summary>
        /// Works only when a next level actually exists above the current one. For example, Level
        /// 3, NextLevel 4 and MaxLevel 5 proceed, while Level 5 with MaxLevel 5 is skipped. The
        /// price shown is the next level's sale price with missing and additional resources marked.
        /// </summary>
        private void SetResourcesData(UserReadGuard user, SceneObject so)
        {
            if(so.NextLevel <= so.MaxLevel && so.NextLevel > so.Level)
            {
                var levelInfo = so.Type.SaleableInfo.GetLevelInfo(so.NextLevel);
                var additionalResources = AdditionalResources.GetAdditionalResources(levelInfo);

                SaleInfo.Value.Price.Set(user, levelInfo.Price, string.Empty, missingResources: so.Buyable.MissingResources, additionalResources: additionalResources);
                SetInstantPrice(user, so, additionalResources);
                // The boost data is recomputed here as well, so boost cost follows resource
                // changes on normalization ticks.
                SetBoostData(user, so);
            }
        }

        /// <summary>
        /// The boost cost is the gold money part of the instant boost price, 0 when there is no
        /// price. A price below 0.01 counts as free.
        /// </summary>
        protected void SetBoostData(UserReadGuard user, SceneObject so)
        {
            var price = user.Shop.GetInstantObjectBoostPrice(so);
            var priceValue = price == null ? 0 : price.GoldMoney;
            BoostCost.Set((int) priceValue);
            FreeBoost.Set(Math.Abs(priceValue) < 0.01);
            // Without time boost items and without a free boost, the boost button goes straight to
            // a gold purchase instead of the boost form.
            ForceBoost.Set(!BoostsHelper.HasTimeBoostItems(user) && !FreeBoost);
            BoostText.SetLocalizedValue(FreeBoost ? "forms-techInfo-freeBoost" : "forms-techInfo-boost");
        }

        private void SetBuyStatus(SceneObject so)
        {
            IsUpgradable.Set(so.Buyable.Status == BuyableStatus.CanBeBought);
        }

        /// <summary>
        /// The drawings block is shown only for an unresearched, unstarted technology that has at
        /// least one required object whose type carries drawing info. The first such required type
        /// supplies the parts.
        /// </summary>
        private void SetDrawingsData(UserReadGuard user, SceneObject so)
        {
            if(so.Level != 0 || so.ConstructionInfo.ConstructionStartTime.HasValue ||
               !so.RequiredObjects.Any(o =>
               {
                   var type = StaticData.GetObjectType(o.TypeId);
                   return type != null && type.DrawingInfo != null;
               }))
            {
                IsDrawingsBlockAvailable.Set(false);
                return;
            }
            IsDrawingsBlockAvailable.Set(!so.ConstructionInfo.ConstructionStartTime.HasValue);

            SceneObjectType drawingType = null;
            for(var i = 0; i < so.RequiredObjects.Length; i++)
            {
                var type = StaticData.GetObjectType(so.RequiredObjects[i].TypeId);
                if(type.DrawingInfo != null)
                {
                    drawingType = type;
                    break;
                }
            }

            if(drawingType == null)
            {
                IsDrawingsBlockAvailable.Set(false);
                return;
            }

            var maxCount = drawingType.DrawingInfo.PartsCount;
            var userDrawing = user.Drawings.GetDrawing(drawingType.Id);
            // A user without this drawing has collected 0 parts.
            var currentCount = userDrawing != null ? userDrawing.DrawingInfo.PartsCollected : 0;

            DrawingsCount.SetLocalizedValue("forms-techInfo-drawingsCount", currentCount, maxCount);

            var drawings = new List<DrawingContext>();
            // One context per part, numbered from 1. A part counts as collected when its entry in
            // DrawingParts is above 0. For example, PartsCount 4 with parts [1,0,2,0] marks parts
            // 1 and 3 as collected.
            for(var i = 0; i < maxCount; i++)
            {
                var drawing = new DrawingContext().Set(so.Type, userDrawing != null && userDrawing.DrawingInfo.DrawingParts[i] > 0, i + 1);
                drawings.Add(drawing);
            }
            Drawings.Set(drawings);

            // The info text switches when parts are priced in black crystals.
            var blackPrice = drawingType.DrawingInfo.PricePerPart.BlackCrystals > 0;
            DrawingInfo.SetLocalizedValue(blackPrice ? "forms-TechInfoForm-descriptionContainer-blackCrystalDrawingInfo" : "forms-TechInfoForm-descriptionContainer-drawingInfo");
        }

        /// <summary>
        /// Lists what this technology unlocks while it is still unresearched, which turns on the
        /// developing block. Researched technologies, or ones with nothing depending on them, clear
        /// IsDeveloping.
        /// </summary>
        protected void SetDependedData(UserReadGuard user, SceneObject so)
        {
            var reqs = StaticData.GetDepenedRequireds(so.Type, true);
            // Reuses the returned sequence when it is already a list, avoiding a second
            // enumeration.
            var list = reqs as List<RequiredObject> ?? reqs.ToList();
            if(so.Level != 0 || list.Count <= 0)
            {
                IsDeveloping.Set(false);
                return;
            }

            // For the command center only the first dependent entry is shown.
            if(so.TypeId == (int)TechnologyTypeId.CommandCenter)
            {
                list = new List<RequiredObject> {list[0]};
            }

            var items = RequiredObjectsContext.GetRequiredObjList(list)
                .ToList();
            items.Sort(DependedItemsComparer);
            DependedItems.Set(user, items);
            IsDeveloping.Set(items.Count != 0);
        }

        /// <summary>
        /// Orders the dependent list. Items in the same category (building, troop or technology)
        /// are sorted by type id. Across categories, types in none of them come first, then
        /// technologies, then troops, then buildings. For example, technology 7, troop 3 and
        /// building 1 sort as technology 7, troop 3, building 1.
        /// </summary>
        private int DependedItemsComparer(RelatedObjItemContext.State stateOne, RelatedObjItemContext.State stateTwo)
        {
            var x = StaticData.GetObjectType(stateOne.RequiredObject.TypeId);
            var y = StaticData.GetObjectType(stateTwo.RequiredObject.TypeId);
            if(x == null)
            {
                return -1;
            }

            if(y == null)
            {
                return 1;
            }

            if(x.IsBuilding && y.IsBuilding || x.IsTroop && y.IsTroop || x.IsTechnology && y.IsTechnology)
            {
                return x.Id.CompareTo(y.Id);
            }

            if(x.IsBuilding)
            {
                return 1;
            }

            if(y.IsBuilding)
            {
                return -1;
            }

            if(x.IsTroop)
            {
                return 1;
            }

            if(y.IsTroop)
            {
                return -1;
            }

            if(x.IsTechnology)
            {
                return 1;
            }

            if(y.IsTechnology)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Updates the cancel button, the progress bar visibility and the remaining time text. The
        /// progress bar start values are reset only when the in-progress state flips.
        /// </summary>
        public void SetProgress(UserReadGuard user, SceneObject so)
        {
            var isContructing = so.ConstructionInfo.IsInProgress;
            ShowCancel.Set(user.Shop.GetCancelTimeLeftSeconds(so).HasValue);
            ProgressVisibility.Set(isContructing);
            if(_wasInProgress != isContructing)
            {
                ResetProgress(user);
                _wasInProgress = isContructing;
            }

            // The duration is shown only for a started construction with at least one second left;
            // otherwise the text is hidden.
            if(so.ConstructionInfo.ConstructionStartTime.HasValue && so.ConstructionInfo.LeftTime != null && so.ConstructionInfo.LeftTime.Value.TotalSeconds >= 1)
            {
                ShowDuration.Set(true);
                DevelopTime.Set(FormatHelper.GetDateTimeString(so.ConstructionInfo.LeftTime.Value, DateFormatModes.Short, true, false, false, false));
            }
            else
            {
                ShowDuration.Set(false);
            }
        }

        /// <summary>
        /// Captures the animation starting point. Progress in percent becomes a 0..1 fraction, and
        /// the remaining time is given in seconds. For example, progress 40 with 120 seconds left
        /// gives 0.4 and 120. Without progress data, the bar starts at 0 with infinite time, so it
        /// does not advance.
        /// </summary>
        private void ResetProgress(UserReadGuard user)
        {
            var so = CurrentState.SceneObjectRef.Get(user);
            if(so.ConstructionInfo.LeftTime != null && so.ConstructionInfo.Progress != null)
            {
                StartValue.Set(so.ConstructionInfo.Progress.Value / 100f);
                LeftTime.Set((float) so.ConstructionInfo.LeftTime.Value.TotalSeconds);
            }
            else
            {
                StartValue.Set(0);
                LeftTime.Set(float.PositiveInfinity);
            }
        }

        /// <summary>
        /// Derived forms can supply a different sale info context; it is created fresh on each full
        /// refresh.
        /// </summary>
        protected virtual void SetSaleInfo()
        {
            SaleInfo.SetValue(new TechnologySaleInfoContext());
        }

        /// <summary>
        /// Empty here; derived forms can show an instant purchase price using the same additional
        /// resources as the regular price.
        /// </summary>
        protected virtual void SetInstantPrice(UserReadGuard user, SceneObject so, AdditionalResources additionalResources) { }

        /// <summary>
        /// Returns true only when construction can proceed. Otherwise it opens the popup or message
        /// matching the first blocking reason and returns false. A missing black market pack is
        /// checked before the buyable status. The callback passed in is given to the resource
        /// popups so that buying can resume after they succeed.
        /// </summary>
        protected bool CheckConstructionAvailability(UserReadGuard user, SceneObject so, Action onOkCallback, bool isInstant = false)
        {
            // The instant purchase path has its own buyable status, separate from the regular one.
            var status = !isInstant ? so.Buyable.Status : so.Buyable.StatusForInstantBuying;

            if(so.Buyable.MissingObjects != null)
            {
                var missingObj = so.Buyable.MissingObjects.FirstOrDefault(o => o.RequiredType == RequiredType.BlackMarketPackItem);
                if(missingObj != null)
                {
                    var headerLocalizationKey = "forms-blackMarketItems_technologyUpgradeHeader";
                    if(missingObj.TypeId == (int) BlackMarketPackType.UpgradeTechnology2)
                    {
                        headerLocalizationKey = "forms-blackMarketItems_technologyHigherLevelUpgradeHeader";
                    }

                    var description = Localizer.Instance.Localize("forms-formRequirement_technologyUpgrade_description", Localizer.Instance.Localize(headerLocalizationKey));
                    // The shortfall is the required pack count minus the packs owned. For example,
                    // requiring 3 while owning 1 asks for 2.
                    var itemsCount = missingObj.Count - user.BlackMarket.GetPackItemsCount((BlackMarketPackType) missingObj.TypeId);
                    var additionalRes = AdditionalResources.GetAdditionalResources((BlackMarketPackType) missingObj.TypeId, (int) itemsCount);

                    MiniBankHelper.OpenMissingResourcesPopup(null, additionalRes, null, 0, MissingResourcesMode.VariaResourcesInfo,
                                                             description, onOkCallback);
                    return false;
                }
            }

            if(status == BuyableStatus.ObjectsOfSameGroupInProgress)
            {
                AppViewModel.Popups.Open(PopupType.ConstructionAvailabilityPopup, new ConstructionAvailabilityContext.State {CurrentSceneObjectRef = CurrentState.SceneObjectRef});
                return false;
            }

            if(status == BuyableStatus.LowUserLevel)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-upgradeObjectControll-warning-LowUserLevel"));
                return false;
            }

            if(status == BuyableStatus.ObjectsLimitReached)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-upgradeObjectControll-warning-TechnologyHasAlreadyBeenResearched"));
                return false;
            }

            if(status == BuyableStatus.ExistingObjectsOfSameTypeShouldHaveMaxLevel)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-upgradeObjectControll-warning-ExistingObjectsOfSameTypeShouldHaveMaxLevel"));
                return false;
            }

            if(status == BuyableStatus.NotEnoughResources)
            {
                // The resources shown are the next level's regular price, or the instant price for
                // instant buying.
                var resources = !isInstant ? so.Type.SaleableInfo.GetLevelInfo(so.NextLevel).Price : user.Shop.GetInstantPrice(so.Type, (short) so.NextLevel);
                MiniBankHelper.OpenMissingResourcesPopup(resources, null, null, 0, MissingResourcesMode.ResourcesPacksOffers, null, onOkCallback);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The buy command is built before the read guard is opened, so it can be handed to the
        /// resource popups as a retry callback. When nothing blocks the purchase, it runs after the
        /// guard is disposed.
        /// </summary>
        public void OnBuyClick()
        {
            Action action = new BuyTechnologyCmd(CurrentState.SceneObjectRef).Execute;

            using(var user = AppModel.ReadUser())
            {
                var canBuy = CheckConstructionAvailability(user, CurrentState.SceneObjectRef.Get(user), action);
                if(!canBuy)
                {
                    return;
                }
            }

            action();
        }

        /// <summary>
        /// There are three paths. A free boost sends the boost command directly and is guarded
        /// against repeats. A forced boost validates a gold purchase and then runs the command.
        /// Otherwise the boost form opens so the user can pick boost items.
        /// </summary>
        public void OnBoostClick()
        {
            if(FreeBoost)
            {
                if(_isBoostProcessInProgress)
                {
                    return;
                }
                _isBoostProcessInProgress = true;
                var cmd = new BuyTechnologyBoostCmd(CurrentState.SceneObjectRef);
                // The guard flag is released on every outcome, so a later tap can retry after an
                // error or cancel.
                cmd.IfCancelledOrError(_ => { _isBoostProcessInProgress = false; })
                   .IfFinished(_ => { _isBoostProcessInProgress = false; })
                   .Execute();
            }
            else if(ForceBoost.Value)
            {
                using(var user = AppModel.ReadUser())
                {
                    MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
                    {
                        Price = user.Shop.GetInstantObjectBoostPrice(CurrentState.SceneObjectRef.Get(user)),
                        OnOkCallback = new BuyTechnologyBoostCmd(CurrentState.SceneObjectRef).Execute
                    });
                }
            }
            else
            {
                AppViewModel.Forms.Open(FormType.BoostForm, new Boost.BoostContext.State(CurrentState.SceneObjectRef));
            }
        }

        /// <summary>
        /// Marks the form dirty both when the cancel starts and when it finishes, so the view
        /// refreshes at each step.
        /// </summary>
        public void OnCancelClick()
        {
            var cmd = new CancelBuyCmd(CurrentState.SceneObjectRef);
            cmd.IfFinished(_ => MarkAsDirty())
               .IfStarting(_ => MarkAsDirty())
               .Execute();
        }
    }
}
