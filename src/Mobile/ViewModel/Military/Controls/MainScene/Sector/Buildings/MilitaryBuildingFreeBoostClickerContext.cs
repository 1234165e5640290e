/*
 * Drives a small overlay for one building that offers a free instant boost while an upgrade runs
 * and a tap to acknowledge a finished build. Set stores the building and forces a resubscribe.
 * SubscribeBuilding listens for that building's removal and construction events. Refresh and
 * RefreshOnNormalized recompute FreeBoost, BuildDone and TriggerHide. A click runs either a boost
 * purchase or a reset of the building's completed display as a command, raising TriggerHide when
 * it finishes. Two flags stop a second click from starting the same command while one is still
 * running.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene.Sector.Buildings
{
    public class MilitaryBuildingFreeBoostClickerContext : RefreshableContext
    {
        public readonly BoolProperty FreeBoost = new BoolProperty();
        public readonly BoolProperty BuildDone = new BoolProperty();
        /// <summary>
        /// Raised by Hide when a click's command finishes; RefreshBoost clears it again only while
        /// the building is in progress.
        /// </summary>
        public readonly BoolProperty TriggerHide = new BoolProperty();

        /// <summary>
        /// Copy of the building taken on every Refresh; the click handler reads it because it runs
        /// outside a refresh and has no user guard of its own.
        /// </summary>
        private UserRef<SceneObject> _sceneObjectRef = new UserRef<SceneObject>();

        private bool _isBoostProcessInProgress;
        private bool _isResetShowCompletedInProgress;

        /// <summary>
        /// Building supplied through Set; Subscribe, Refresh and RefreshOnNormalized all check
        /// IsNull before reading it.
        /// </summary>
        private UserRef<SceneObject> _building;

        public MilitaryBuildingFreeBoostClickerContext() : base()
        {
        }

        /// <summary>
        /// Sealed so derived contexts add subscriptions through SubscribeBuilding instead.
        /// </summary>
        protected sealed override void Subscribe(UserReadGuard user)
        {
            if (!_building.IsNull)
            {
                SubscribeBuilding(user, _building.Get(user));
            }
        }

        protected virtual void SubscribeBuilding(UserReadGuard user, SceneObject so)
        {
            // The filter passes only removals whose id matches this building, so removing other
            // buildings does not trigger this context.
            Subscriber.Enable(user.Sector.OnBuildingsRemoved, (o) => so.Id == o.Id);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnTypeChanged);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnConstructionFinished);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnConstructionStarted);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnLevelChanged);
        }

        /// <summary>
        /// Marking dirty with resubscribe drops the listeners for the old building and runs
        /// Subscribe and Refresh for the new one.
        /// </summary>
        public void Set(UserRef<SceneObject> building)
        {
            _building = building;
            MarkAsDirtyAndResubscribe();
        }

        protected sealed override void Refresh(UserReadGuard user)
        {
            if (_building.IsNull)
            {
                return;
            }

            var so = _building.Get(user);

            _sceneObjectRef.Set(user, so);

            RefreshBuildingProgress(so);
            // Keeps RefreshOnNormalized recomputing the properties after this refresh; it is
            // switched off again when the building is cleared or its type is unsupported.
            Subscriber.EnableOnNormalized(user);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            if (_building.IsNull)
            {
                Subscriber.DisableOnNormalized();
                return;
            }

            RefreshBuildingProgress(_building.Get(user));
        }

        /// <summary>
        /// Rejects gun and missile turrets, type id 800, every id in the gates list and ids 506 to
        /// 512 inclusive; for example 505 and 513 pass, while 506 and 512 fail.
        /// </summary>
        private bool IsSupportBuildingType(SceneObject so)
        {
            switch (so.TypeId)
            {
                case BuildingTypeId.BuildingIdGunTurrets:
                case BuildingTypeId.BuildingIdMissileTurrets:
                case 800:
                    return false;
                default:
                    for (var i = 0; i < BuildingTypeId.BuildingIdsGates.Length; i++)
                    {
                        var type = BuildingTypeId.BuildingIdsGates[i];
                        if (so.TypeId == type)
                        {
                            return false;
                        }
                    }

                    return so.TypeId < 506 || so.TypeId > 512;
            }
        }

        private void RefreshBuildingProgress(SceneObject so)
        {
            // An unsupported building also stops normalized refreshes and leaves the three
            // properties at their last values.
            if (!IsSupportBuildingType(so))
            {
                Subscriber.DisableOnNormalized();
                return;
            }

            RefreshBoost(so);
        }

        /// <summary>
        /// Free only when the building is in progress, not broken, has type building info that
        /// allows boosting, is upgrading with time left, and the shop's instant boost price exists
        /// with a zero gold amount after the int cast.
        /// </summary>
        private static bool IsBoostable(SceneObject so)
        {
            if (!so.InProgress || so.BuildingInfo.Broken || so.Type == null || so.Type.BuildingInfo == null ||
                so.Type.BuildingInfo.BoostIsNotAllowed)
            {
                return false;
            }

            var isUpgrade = so.IsUpgrading();
            var hasLeftTime = so.HasLeftTime();

            if (!isUpgrade || !hasLeftTime)
            {
                return false;
            }

            bool result;

            // Static and given no guard, so it opens its own user read for the price lookup.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var price = user.Shop.GetInstantObjectBoostPrice(so, false);
                var isFree = price != null && (int)price.GoldMoney == 0;
                result = isFree;
            }

            return result;
        }

        private void RefreshBoost(SceneObject so)
        {
            var isBoostable = IsBoostable(so);
            FreeBoost.Set(isBoostable);
            BuildDone.Set(so.GraphicsInfo.ShowCompleted && !so.InProgress);

            // A hide raised after construction ends stays set until a new construction puts the
            // building back in progress.
            if (so.InProgress)
            {
                TriggerHide.Set(false);
            }
        }

        public void OnFreeBoostClick()
        {
            if (FreeBoost)
            {
                // Ignores repeat clicks while a boost purchase is still running.
                if (_isBoostProcessInProgress)
                {
                    return;
                }

                if (_sceneObjectRef.IsNull)
                {
                    return;
                }

                var cmd = new BuyBuildingBoostCmd(_sceneObjectRef);
                // On cancel or error the flag is cleared and the context is marked dirty so the
                // properties are rebuilt from the model.
                cmd.IfCancelledOrError(cmd1 =>
                    {
                        _isBoostProcessInProgress = false;
                        MarkAsDirty();
                    })
                    .IfStarting(obj => _isBoostProcessInProgress = true)
                    .IfFinished(cmd1 =>
                    {
                        _isBoostProcessInProgress = false;
                        Hide();
                    })
                    .Execute();
            }
            else
            {
                // Without a free boost, a click acknowledges a finished building, but only when it
                // still shows completed and no reset is already running.
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    var building = _sceneObjectRef.Get(user);
                    if (building == null || !building.GraphicsInfo.ShowCompleted || _isResetShowCompletedInProgress)
                    {
                        return;
                    }

                    var cmd = new ResetBuildingCompletedCmd(_sceneObjectRef);
                    // Only the finish callback clears the reset flag; cancel or error just marks
                    // the context dirty.
                    cmd.IfCancelledOrError(cmd1 => MarkAsDirty())
                        .IfStarting(obj => _isResetShowCompletedInProgress = true)
                        .IfFinished(cmd1 =>
                        {
                            _isResetShowCompletedInProgress = false;
                            Hide();
                        })
                        .Execute();
                }
            }
        }

        private void Hide()
        {
            TriggerHide.Set(true);
        }
    }
}
