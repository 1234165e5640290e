/*
 * Backs one row in a troop list. Set fills the display properties from a Params bundle, and in
 * info usage it derives count, loss and alive-ratio values. In other usages it also passes the
 * send parameters to SelectableTroop and, for strategy troops, passes the selected quantity to
 * StrategyTroop. OnEnabled wires the slider's selected value into StrategyTroop's count. Select
 * switches the slider between full and cleared selection and raises OnSelected. OnOpenUnitInfo
 * opens a unit info form, except for one type id, which opens building info for the highest-level
 * building of one building type instead.
 */
using System;
using System.Globalization;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopsClassification;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopItem
{
    public class TroopItemContext : SimpleContext, ISettableContext2<TroopItemContext.Params>
    {
        /// <summary>
        /// Params is a class, so Set needs a non-null instance, and it reads
        /// TroopsParams.GeneralParams even for empty rows.
        /// </summary>
        public class Params
        {
            public SceneObjectType Sot;
            public TroopsCount Count;
            public TroopType TroopType;
            public string EmptyText;
            public double MaxAntigen;
            public bool IsRefresh;
            public bool HeaderVisibility;
            public bool GroupIdTextVisibility;
            public bool StrikeVisibility;

            /// <summary>
            /// Set adds this as a handler of SelectableTroop.OnSupportGroupChange on each call for
            /// a non-regular troop in non-info usage.
            /// </summary>
            public Action OnSupportGroupChanged;

            public TroopsGroupIdContext.Params TroopsParams;
            public StrategyTroopItemContext.Params StrategyTroopParams;
            public SelectableTroopItem.Params SendTroopParams;
        }

        public readonly SelectableTroopItem SelectableTroop;
        public readonly StrategyTroopItemContext StrategyTroop = new StrategyTroopItemContext();
        public readonly Property<SceneObjectType> UnitType = new Property<SceneObjectType>();
        public readonly BoolProperty IsSelected = new BoolProperty();
        public readonly BoolProperty StrikeVisibility = new BoolProperty();
        public readonly IntProperty TroopTypeIndex = new IntProperty();
        public readonly IntProperty AliveTroopsIndex = new IntProperty();
        public readonly IntProperty TroopCategoryId = new IntProperty();
        public readonly IntProperty ColorIndex = new IntProperty();
        public readonly IntProperty KindId = new IntProperty();
        public readonly IntProperty UnitId = new IntProperty();
        public readonly StringProperty EmptyText = new StringProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty HeaderText = new StringProperty();
        public readonly IntProperty GroupId = new IntProperty();
        public readonly StringProperty GroupTitleText = new StringProperty();
        public readonly StringProperty CountAndAlive = new StringProperty();
        public readonly StringProperty Losses = new StringProperty();
        public readonly StringProperty CountAndLooses = new StringProperty();
        public readonly FloatProperty CountLoosesRation = new FloatProperty();
        public readonly FloatProperty AliveLoosesRation = new FloatProperty();
        public readonly BoolProperty ShowLoses = new BoolProperty();
        public SceneObjectType SceneObjType { get; private set; }
        public TroopType Type { get; private set; }
        public int Id { get; private set; }

        public bool MarkedAsBunker { get { return SelectableTroop.MarkedAsBunker; } }

        /// <summary>
        /// This delegate backs the OnSelected event and is invoked only by Select, after the
        /// selection state has changed.
        /// </summary>
        private Action<TroopItemContext> _onSelected;
        /// <summary>
        /// Copied from the general params in Set, then passed on to the unit info form state.
        /// </summary>
        protected UserRef<Location> EmitterRef;

        /// <summary>
        /// Set from the general params in Set. OnOpenUnitInfo uses it to skip the building shortcut
        /// for foreign troops and passes it to the unit info form.
        /// </summary>
        private TroopsOwnerType _troopsOwnerType;

        public event Action<TroopItemContext> OnSelected
        {
            add { _onSelected += value; }
            remove { _onSelected -= value; }
        }

        public TroopItemContext() : this(new SelectableTroopItem())
        {
        }

        /// <summary>
        /// Rejecting null here means SelectableTroop, and therefore MarkedAsBunker and Select, can
        /// always dereference it.
        /// </summary>
        public TroopItemContext(SelectableTroopItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item", "Context is null");

            SelectableTroop = item;
        }

        protected override void OnEnabled()
        {
            // Slider changes only update StrategyTroop's stored count. Its displayed values change
            // at its next Refresh.
            SelectableTroop.Slider.OnSelectedValueChanged += StrategyTroop.UpdateCount;
        }

        /// <summary>
        /// The first block runs for every row, so empty rows still reset the empty text, strike,
        /// header and type index. Later properties keep whatever a previous Set left in them.
        /// </summary>
        public void Set(UserReadGuard user, Params data)
        {
            TroopsContext.Params contextParams = data.TroopsParams.GeneralParams;

            bool isEmpty = data.TroopType == TroopType.Empty;
            EmptyText.Set(isEmpty ? data.EmptyText : string.Empty);
            StrikeVisibility.Set(data.StrikeVisibility);
            HeaderText.Set(data.HeaderVisibility ? data.TroopsParams.HeaderText : string.Empty);
            TroopTypeIndex.Set((int)data.TroopType);

            // Empty rows and rows without a type stop here, before the owner type, identity or
            // counts are touched.
            if (isEmpty || data.Sot == null)
                return;

            _troopsOwnerType = contextParams.OwnerType;

            SceneObjType = data.Sot;
            Id = SceneObjType.Id;
            Type = data.TroopType;

            UnitId.Set(Id);
            ColorIndex.Set((int)data.Sot.TroopsInfo.KindId);
            KindId.Set((int)SceneObjType.TroopsInfo.KindId);
            TroopCategoryId.Set((int)TroopsItemHelper.GetTroopType(data.Sot.Id));
            // Each Set clears the selected flag, even if the slider below keeps a selected
            // quantity.
            IsSelected.Set(false);
            UnitType.Set(data.Sot);
            SetCountAndLooses(data.Count, contextParams.UsageType);

            Name.Set(TroopsHelper.GetTroopNameString(user, SceneObjType));
            GroupId.Set((int)data.Sot.TroopsInfo.GroupId);
            GroupTitleText.Set(data.GroupIdTextVisibility ? Localizer.Instance.Localize(TroopsLocalizationHelper.GetTroopsGroupIdTitle(data.Sot.TroopsInfo.GroupId)) : string.Empty);
            EmitterRef = data.TroopsParams.GeneralParams.EmitterRef;

            // Info rows are display-only, so SelectableTroop and StrategyTroop are not set for
            // them.
            if (contextParams.UsageType == TroopsUsageType.Info)
                return;

            SelectableTroop.Set(user, data.SendTroopParams);

            if (data.TroopType != TroopType.Regular)
                SelectableTroop.OnSupportGroupChange += data.OnSupportGroupChanged;

            if (data.TroopType == TroopType.Strategy)
            {
                // Info usage has already returned by this point, so the strategy count is always
                // built from the slider's current selected quantity.
                var startegyTroopsCount = GetStartegyTroopsCount(contextParams.UsageType, data.Count, SelectableTroop.SelectedQuantity);
                StrategyTroop.Set(user, data.StrategyTroopParams, startegyTroopsCount);
            }
        }

        /// <summary>
        /// Info usage keeps the row's real count. Any other usage reports the selected quantity as
        /// the total and leaves losses unknown.
        /// </summary>
        private static TroopsCount GetStartegyTroopsCount(TroopsUsageType usageType, TroopsCount basicTroopsCount, int selectedQuantity)
        {
            if (usageType == TroopsUsageType.Info)
                return basicTroopsCount;

            return new TroopsCount
            {
                TotalCount = selectedQuantity,
                LooseCount = null
            };
        }

        /// <summary>
        /// Only info usage sets the ratio, alive-index and loss properties. Selectable usage fills
        /// only the count text, and any other usage leaves both strings empty.
        /// </summary>
        private void SetCountAndLooses(TroopsCount count, TroopsUsageType usageType)
        {
            var countAndLosesString = string.Empty;
            var countAndAliveString = string.Empty;
            switch (usageType)
            {
                case TroopsUsageType.Info:
                    countAndLosesString = TroopsItemHelper.GetCountString(count);
                    countAndAliveString = TroopsItemHelper.GetAliveCountString(count);
                    // The loss marker shows only for a known loss above zero. A null loss and a
                    // zero loss both hide it.
                    ShowLoses.Set(count.LooseCount.HasValue && (count.LooseCount.Value > 0));
                    Losses.Set(count.LooseCount == null ? "??" : count.LooseCount.Value.ToString(CultureInfo.InvariantCulture));

                    if (count.TotalCount != null && count.LooseCount != null)
                    {
                        // With a total of 10 and a loss of 3, the loss ratio is 0.3 and the alive
                        // ratio is 0.7, which gives alive index 0.
                        CountLoosesRation.Set(count.LooseCount.Value/(float) count.TotalCount.Value);

                        var aliveRatio = (count.TotalCount.Value - count.LooseCount.Value)/(float) count.TotalCount.Value;
                        AliveLoosesRation.Set(aliveRatio);
                        AliveTroopsIndex.Set(GetAliveTroopsIndex(aliveRatio));
                    }
                    else
                    {
                        // When either count is unknown, the bar shows everything alive and nothing
                        // lost. Index 3 marks this case apart from the three ratio bands.
                        AliveLoosesRation.Set(1);
                        CountLoosesRation.Set(0);
                        AliveTroopsIndex.Set(3);
                    }
                    break;
                case TroopsUsageType.Selectable:
                    if (count.TotalCount != null)
                        countAndLosesString = count.TotalCount.Value.ToString(CultureInfo.InvariantCulture);
                    break;
            }

            CountAndLooses.Set(countAndLosesString);
            CountAndAlive.Set(countAndAliveString);
        }

        /// <summary>
        /// Maps the alive ratio to a band: 0.7 gives 0, 0.4 gives 1, and 0.2 gives 2. Exactly 0.5
        /// fits no condition and falls through to 0.
        /// </summary>
        private static int GetAliveTroopsIndex(float aliveRatio)
        {
            if (aliveRatio > 0.5f)
                return 0;
            if (aliveRatio < 0.5f && aliveRatio > 0.25f)
                return 1;
            if (aliveRatio <= 0.25f)
                return 2;

            return 0;
        }

        public bool CheckBunkerMark(bool? isBunker)
        {
            // A row without a type never matches. A null filter matches any typed row, and
            // otherwise the row's bunker mark must equal the requested value.
            return SceneObjType != null && (isBunker == null || (MarkedAsBunker == isBunker.GetValueOrDefault() && isBunker.HasValue));
        }

        public void OnOpenUnitInfo()
        {
            // For this type id, foreign troops get nothing. Otherwise the highest-level building
            // of the extractor rig type is looked up under a short read guard, and building info
            // opens only if one was found.
            if (SceneObjType.Id == 9006)
            {
                if (_troopsOwnerType == TroopsOwnerType.Foreign)
                    return;

                UserRef<SceneObject> foundArsenal;
                using (UserReadGuard user = AppModel.ReadUser())
                    foundArsenal = UserRef.Make<SceneObject>(user, user.Sector.GetBuildingWithMaxLevel(BuildingTypeId.BuildingIdExtractorRig, 0, null));

                if (!foundArsenal.IsNull)
                    AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(foundArsenal));

                return;
            }

            // Every other type opens the unit info form with the owner type and emitter stored by
            // the last Set.
            var unitInfoState = new UnitInfoContext.State(SceneObjType, UnitInfoContext.UnitSource.NonBuyingSource, null, _troopsOwnerType, EmitterRef);

            AppViewModel.Forms.Open(FormType.UnitInfoForm, unitInfoState);
        }

        public void Select()
        {
            // Select toggles: a fully selected slider is cleared, and any other amount, including
            // a partial one, is raised to the maximum. Listeners are told in both cases.
            if (SelectableTroop.Slider.IsEntirelySelected)
            {
                SelectableTroop.UnselectMaxTroopsAmount();
                IsSelected.Set(false);
            }
            else
            {
                SelectableTroop.Slider.SetMaxQuantity();
                IsSelected.Set(true);
            }

            if (_onSelected != null)
                _onSelected(this);
        }

        /// <summary>
        /// Unselect clears only the flag. The slider's selected quantity stays unchanged.
        /// </summary>
        public void Unselect()
        {
            IsSelected.Set(false);
        }
    }
}
