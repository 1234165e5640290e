/*
 * Drives the troop info control. Set stores the data or a new filter and marks the context dirty,
 * and the actual work happens in Refresh. Refresh updates the header, picks the troop dictionary,
 * totals it, works out the owner type, and pushes the results to the troop list and the parameters
 * panel. Subscribe registers the user's unit and troop change events with the base subscriber.
 * LoadLocations runs a radar locations command, keeps IsLoading true while it runs, and marks the
 * context dirty when it succeeds.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Map.Commands;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using JetBrains.Annotations;

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopsClassification
{
    public class TroopsInfoControlContext : RefreshableContext, ISettableContext<TroopsInfoControlContext.Data>
    {
        public struct Data
        {
            public TroopsFilterHelper.FilterSettings FilterSettings;
            public TroopsFilterHelper.Filter Filter;
            public TroopsUsageType TroopsUsageType;
            public TroopsOrderId OrderId;
            [CanBeNull] public Dictionary<int, long> Troops;
            [CanBeNull] public UserRef<Location> EmitterRef;
        }

        /// <summary>
        /// This is kept apart from _data.Filter, so Set(filter) can change the filter while keeping
        /// the rest of the stored data.
        /// </summary>
        private TroopsFilterHelper.Filter _filter;
        public readonly BoolProperty IsLoading = new BoolProperty();
        public readonly TroopsContext Troops = new TroopsContext();
        public readonly TroopsInfoHeaderContext Header = new TroopsInfoHeaderContext();
        public readonly TroopsInfoParametersContext TroopsParameters = new TroopsInfoParametersContext();
        public long TotalTroopsAmount { get; private set; }
        /// <summary>
        /// Rebuilt on each Refresh and shared with the troop list and the parameters panel.
        /// </summary>
        public Dictionary<int, long> FilteredTroops { get; private set; }
        private Data _data;

        public TroopsInfoControlContext()
        {
        }

        /// <summary>
        /// Replaces the data and its filter together. Nothing is recalculated until the base class
        /// runs Refresh after MarkAsDirty.
        /// </summary>
        public void Set(Data data)
        {
            _data = data;
            _filter = data.Filter;
            MarkAsDirty();
        }

        public void Set(TroopsFilterHelper.Filter filter)
        {
            _filter = filter;
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable<Unit>(user.Units.OnUnitAdded);
            Subscriber.Enable<Unit>(user.Units.OnUnitRemoved);
            Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
            Subscriber.Enable(user.Troops.OnTroopsChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            Header.Set(user,
                new TroopsInfoHeaderContext.Params
                {
                    TroopsData = _data.FilterSettings,
                    OrderId = _data.OrderId,
                    LoadLocations = LoadLocations,
                    FilterCategory = _filter.CategoryFilter
                });

            // An explicit troop dictionary wins and is used as given. The category filter and
            // filter settings only select troops when none was passed in.
            FilteredTroops = _data.Troops ?? TroopsFilterHelper.GetFilteredTroops(user, _filter.CategoryFilter, _data.FilterSettings);

            TotalTroopsAmount = TroopsParametersHelper.GetTotalTroopsAmount(FilteredTroops);

            var ownerType = UnitHelper.GetTroopsOwnerType(_filter.CategoryFilter, _data.FilterSettings.OwnerId);

            TroopsContext.Params parametetrsContextParams = new TroopsContext.Params
            {
                FilterCategory = _filter.CategoryFilter,
                KindIdTypes = new[] { _filter.KindIdfilter },
                OwnerType = ownerType,
                UsageType = _data.TroopsUsageType,
                EmitterRef = _data.EmitterRef,
            };

            Troops.Set(user, FilteredTroops, parametetrsContextParams);
            TroopsParameters.Set(user, FilteredTroops, _filter.CategoryFilter, ownerType, _data.EmitterRef);
        }

        /// <summary>
        /// Handed to the header as a callback. On success, MarkAsDirty makes the next Refresh
        /// rebuild everything with the loaded locations.
        /// </summary>
        protected void LoadLocations()
        {
            var cmd = new GetRadarLocationsCmd();

            // IsLoading is set true when the command starts and false when it finishes. The dirty
            // mark is added only on an OK result.
            cmd.IfStarting(cmdl => IsLoading.Set(true)).
                IfOk(cmdl => MarkAsDirty()).
                IfFinished(cmdl=>IsLoading.Set(false)).
                Execute();
        }
    }
}
