/*
 * Drives the building info form from its State, which names the scene object to show plus an
 * optional slot, a second object reference and a display mode. Subscribe listens to buy, level and
 * type changes of the object and to construction starts from the tab. Refresh updates the title on
 * every pass but fills the tab only on the first refresh after a state change. When construction
 * starts, the state is pointed at the new object and the form is marked dirty and resubscribed.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BuildingInfo
{
    public class BuildingInfoContext : FormContext<BuildingInfoContext.State>
    {
        /// <summary>
        /// Set by OnStateChanged and cleared by the first Refresh, so BuildingInfo.Set runs once
        /// per state.
        /// </summary>
        protected bool _firstRefresh;
        public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext(true);

        protected override void OnStateChanged()
        {
            _firstRefresh = true;
        }

        /// <summary>
        /// With no object reference nothing is subscribed and the method returns early.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            CheckEmptyState();

            if(CurrentState.ObjectRef.IsNull)
                return;
            var so = CurrentState.ObjectRef.Get(user);
            Subscriber.Enable(so.Buyable.OnChanged);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnLevelChanged);
            Subscriber.Enable(so.ConstructionInfo.Constructable.OnTypeChanged);
            if (BuildingInfo != null)
                BuildingInfo.OnSceneObjectConstructionStarted += SetObject;
        }

        /// <summary>
        /// A null state or empty reference is rejected here, unlike Subscribe which just returns.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            if (CurrentState == null || CurrentState.ObjectRef.IsNull)
                throw new InvalidOperationException("Cannot initialize BuildingInfoViewModel, wrong state.");
            var so = CurrentState.ObjectRef.Get(user);
            // The title is rebuilt on every refresh so type changes show; the tab itself is not
            // reset.
            TitleText.Set(BuildingFormatHelper.GetFormatedBuildingString(so.Type));

            if (!_firstRefresh) return;
            _firstRefresh = false;

            BuildingInfo.Set(CurrentState.ObjectRef, TitleText.Value, CurrentState.SlotId, CurrentState.CurrentSotRef, CurrentState.Mode);
        }

        /// <summary>
        /// Points the existing state at the new object instead of raising a state change, then asks
        /// for a resubscribe and refresh.
        /// </summary>
        private void SetObject(UserReadGuard user, SceneObject so)
        {
            CurrentState.ObjectRef = new UserRef<SceneObject>(user, so);
            MarkAsDirtyAndResubscribe();
        }

        /// <summary>
        /// Constructors without a mode argument use Mode.Full; the type-based ones read the user to
        /// build or fetch the object.
        /// </summary>
        public class State
        {
            public UserRef<SceneObject> ObjectRef;
            public int? SlotId;
            public UserRef<SceneObject> CurrentSotRef;
            public BuildingInfoTabContext.Mode Mode;

            public State() { }

            public State(UserRef<SceneObject> sceneObjectRef)
            {
                ObjectRef = sceneObjectRef;
                Mode = BuildingInfoTabContext.Mode.Full;
            }

            public State(UserRef<SceneObject> sceneObjectRef, int? slotId)
            {
                SlotId = slotId;
                ObjectRef = sceneObjectRef;
                Mode = BuildingInfoTabContext.Mode.Full;
            }

            /// <summary>
            /// Builds a fresh buying building of the type and sets its level to requiredLevel, e.g.
            /// to preview level 5 of an unbuilt type.
            /// </summary>
            public State(SceneObjectType type, BuildingInfoTabContext.Mode mode, int requiredLevel)
            {
                SlotId = null;
                Mode = mode;
                using (var user = AppModel.ReadUser())
                {
                    var so = SceneObjectFactory.MakeBuyingBuilding(type);
                    so.ConstructionInfo.Level = requiredLevel;
                    ObjectRef.Set(user, so);
                }
            }

            /// <summary>
            /// Uses the user's buying object for the type rather than creating a new one.
            /// </summary>
            public State(SceneObjectType type, int? slotId)
            {
                SlotId = slotId;
                Mode = BuildingInfoTabContext.Mode.Full;
                using (var user = AppModel.ReadUser())
                    ObjectRef.Set(user, user.Buying.GetBuyingObject(type));
            }

            public State(SceneObjectType type, int? slotId, UserRef<SceneObject> currentSotRef)
            {
                SlotId = slotId;
                Mode = BuildingInfoTabContext.Mode.Full;
                using (var user = AppModel.ReadUser())
                    ObjectRef.Set(user, user.Buying.GetBuyingObject(type));
                CurrentSotRef = currentSotRef;
            }
        }
    }
}
