using System.Globalization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Hospital;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;

namespace Assets.Mobile.ViewModel.Base.Forms.HospitalForm
{
    /// <summary>
    /// Hospital form: the building's info tab, the free resurrection bonus of its level and the
    /// next one, and the hospital tab that heals the losses. A flavour supplies its own hospital
    /// tab through SetHospital.
    /// </summary>
    public class HospitalFormContext : FormContext<HospitalFormContext.State>
    {
        public enum Tab
        {
            BuildingInfo,
            Heailing,
            Hospital
        }

        public enum HospitalTypes
        {
            MilitaryHospital = 152,
            CivilHospital = 156
        }

        public readonly IntProperty TabIndex = new IntProperty();
        public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext(false);
        public readonly HospitalBonusContext CurrentBonus = new HospitalBonusContext();
        public readonly HospitalBonusContext NextBonus = new HospitalBonusContext();
        public readonly BoolProperty ShowNextBonus = new BoolProperty();
        public readonly VariableContext<HospitalTabContext> Hospital = new VariableContext<HospitalTabContext>(null);

        protected HospitalTabContext _context;

        private UserRef<SceneObject> _buildingRef;

        public HospitalFormContext()
        {
            TabIndex.OnChange += TabSwitch;
        }

        /// <summary>
        /// The building the form shows when it is opened without one, or with another type.
        /// </summary>
        public virtual int HospitalTypeId
        {
            get { return (int) HospitalTypes.MilitaryHospital; }
        }

        /// <summary>
        /// True when the type id is not the hospital's, so the form looks the hospital up itself.
        /// </summary>
        public virtual bool CheckingTypeId(int value)
        {
            return value != HospitalTypeId;
        }

        protected override void Initialize(UserReadGuard user)
        {
            CheckEmptyState();

            var building = CurrentState.Building.IsNull ? null : CurrentState.Building.Get(user);
            if (building == null || CheckingTypeId(building.TypeId))
                building = user.Sector.GetBuildingByType(HospitalTypeId);
            _buildingRef = building == null ? new UserRef<SceneObject>() : new UserRef<SceneObject>(user, building);

            if (building != null)
                TitleText.Set(building.Type.Name);
            BuildingInfo.Set(_buildingRef, TitleText.Value);

            // The hospital tab is made once and kept for later openings.
            if (_context == null)
            {
                SetHospital();
                Hospital.SetValue(_context);
            }

            TabIndex.Set((int) GetTabIndex());
        }

        protected override void Subscribe(UserReadGuard user)
        {
            if (_buildingRef.IsNull)
                return;
            Subscriber.Enable(_buildingRef.Get(user).ConstructionInfo.Constructable.OnLevelChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (_buildingRef.IsNull)
                return;

            var building = _buildingRef.Get(user);
            var info = building.Type.BuildingInfo;
            CurrentBonus.Set(info.GetLevelInfo(building.Level), false);

            // At the last level there is no next bonus to show.
            ShowNextBonus.Set(building.Level < building.MaxLevel);
            if (ShowNextBonus)
                NextBonus.Set(info.GetLevelInfo(building.Level + 1), true);
        }

        /// <summary>
        /// The tab the form opens on.
        /// </summary>
        protected virtual Tab GetTabIndex()
        {
            return CurrentState.TabToOpen;
        }

        /// <summary>
        /// Runs on every tab change; the tab is kept so the form reopens on it.
        /// </summary>
        protected virtual void TabSwitch()
        {
            if (CurrentState != null)
                CurrentState.TabToOpen = (Tab) TabIndex.Value;
        }

        /// <summary>
        /// Sets _context to the tab that lists and heals the losses.
        /// </summary>
        protected virtual void SetHospital()
        {
            var hospital = new HospitalTabContext();
            hospital.Set(true);
            _context = hospital;
        }

        public class State
        {
            public UserRef<SceneObject> Building;
            public Tab TabToOpen = Tab.Heailing;
        }

        /// <summary>
        /// The free resurrection of one hospital level: the attack percent, and both percents when
        /// they differ.
        /// </summary>
        public class HospitalBonusContext : SimpleContext
        {
            public readonly StringProperty Value = new StringProperty();
            public readonly StringProperty ExtraText = new StringProperty();

            public void Set(BuildingLevelInfo info, bool isNextLevel)
            {
                SetBonus(info, Value, ExtraText, isNextLevel);
            }

            /// <summary>
            /// A level without both percents leaves the texts as they were. A next level shows its
            /// percents with a plus sign.
            /// </summary>
            public static void SetBonus(BuildingLevelInfo info, StringProperty value, StringProperty extraText, bool isNextLevel)
            {
                if (info == null || info.FreeLossesResurrectionPercentAttack == null || info.FreeLossesResurrectionPercentDefence == null)
                    return;

                var format = isNextLevel ? "+{0}%" : "{0}%";
                var attack = string.Format(CultureInfo.InvariantCulture, format, info.FreeLossesResurrectionPercentAttack.Value);
                var defence = string.Format(CultureInfo.InvariantCulture, format, info.FreeLossesResurrectionPercentDefence.Value);
                value.Set(attack);
                extraText.Set(attack == defence ? attack : attack + " / " + defence);
            }
        }
    }
}
