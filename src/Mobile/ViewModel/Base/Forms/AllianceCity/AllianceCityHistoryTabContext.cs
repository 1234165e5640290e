namespace Assets.Mobile.ViewModel.Base.Forms.AllianceCity
{
    using System;
    using System.Linq;
    using System.Reflection;
    using Core.Dependencies.Logging;
    using Core.Dependencies.Utility;
    using Core.Model;
    using Core.Model.Gameplay;
    using Core.Model.Gameplay.Alliances.Cities.Data;
    using Core.ViewModel.Common.Contextes;
    using Core.ViewModel.Common.Contextes.Core;
    using Helpers;

    public class AllianceCityHistoryTabContext : RefreshableContext
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public enum DropDownValue
        {
            All,
            Income,
            Outcome
        }

        public readonly IntProperty TabIndex = new IntProperty();
        public readonly Controls.DropDown.DropDownContext OperationDropDownContext = new Controls.DropDown.DropDownContext();
        public readonly IntProperty DropDownIndex = new IntProperty();
        public readonly IntProperty ResourceCount = new IntProperty();
        public readonly ContextList<AllianceCityHistoryItemContext> HistoryItems = new ContextList<AllianceCityHistoryItemContext>();

        protected override void Initialize(UserReadGuard user)
        {
            OperationDropDownContext.Set(new[]
            {
                "forms-allianceCityInfo-history-dropDown-all",
                "forms-allianceCityInfo-history-dropDown-income",
                "forms-allianceCityInfo-history-dropDown-outcome"
            }, (int)DropDownValue.All);
        }

        protected override void OnEnabled()
        {
            TabIndex.OnChange += OnTabChange;
            OperationDropDownContext.OnItemSelected += FillData;
        }

        protected override void OnDisabled()
        {
            TabIndex.OnChange -= OnTabChange;
            OperationDropDownContext.OnItemSelected -= FillData;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Alliance.City.OnChanged);
            Subscriber.Enable(user.Alliance.City.Technology.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            FillData();
        }

        protected void OnTabChange()
        {
            OperationDropDownContext.SetIndex((int)DropDownValue.All);
            FillData();
        }

        private void FillData()
        {
            DropDownIndex.Set(OperationDropDownContext.Index);
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                switch ((AllianceResourceType)TabIndex.Value)
                {
                    case AllianceResourceType.Cash:
                        FillCashData(user);
                        break;
                    case AllianceResourceType.TechPoints:
                        FillTechPointsData(user);
                        break;
                    default:
                        Log.Error("TabIndex: ArgumentOutOfRangeException");
                        break;
                }
            }
        }

        private void FillCashData(UserReadGuard user)
        {
            ResourceCount.Set((int)user.Alliance.City.Resources.Cash);
            if (user.Alliance.City.ResourcesHistory != null
                && user.Alliance.City.ResourcesHistory.Items != null)
            {
                var historyItems = user.Alliance.City.ResourcesHistory.Items
                    .Where(item =>
                    {
                        if (item.Canceled)
                        {
                            return false;
                        }
                        if (item.Resources.Cash > 0)
                        {
                            return OperationDropDownContext.Index == (int)DropDownValue.All
                                || OperationDropDownContext.Index == (int)DropDownValue.Income;
                        }
                        return item.Resources.Cash < 0
                            && (OperationDropDownContext.Index == (int)DropDownValue.All
                                || OperationDropDownContext.Index == (int)DropDownValue.Outcome);
                    })
                    .Select(item => new AllianceCityHistoryItemContext.State
                        {
                            HistoryItem = item,
                            ResourceType = AllianceResourceType.Cash
                        }).ToList();
                historyItems.Sort(HistoryItemsComparer);
                HistoryItems.Set(historyItems);
            }
            else
            {
                HistoryItems.Clear();
            }
        }

        private void FillTechPointsData(UserReadGuard user)
        {
            ResourceCount.Set((int)user.Alliance.City.Resources.TechPoints);
            if (user.Alliance.City.ResourcesHistory != null
                && user.Alliance.City.ResourcesHistory.Items != null)
            {
                var historyItems = user.Alliance.City.ResourcesHistory.Items
                    .Where(item =>
                    {
                        if (item.Canceled)
                        {
                            return false;
                        }
                        if (item.Resources.TechPoints > 0)
                        {
                            return OperationDropDownContext.Index == (int)DropDownValue.All
                                || OperationDropDownContext.Index == (int)DropDownValue.Income;
                        }
                        return item.Resources.TechPoints < 0
                            && (OperationDropDownContext.Index == (int)DropDownValue.All
                                || OperationDropDownContext.Index == (int)DropDownValue.Outcome);
                    })
                    .Select(item => new AllianceCityHistoryItemContext.State
                    {
                        HistoryItem = item,
                        ResourceType = AllianceResourceType.TechPoints
                    }).ToList();
                historyItems.Sort(HistoryItemsComparer);
                HistoryItems.Set(historyItems);
            }
            else
            {
                HistoryItems.Clear();
            }
        }

        private int HistoryItemsComparer(AllianceCityHistoryItemContext.State x,
            AllianceCityHistoryItemContext.State y)
        {
            var result = y.HistoryItem.Time.CompareTo(x.HistoryItem.Time);
            if (result != 0)
            {
                return result;
            }
            if (x.HistoryItem.CityTechnologyUpgrade != null && y.HistoryItem.CityTechnologyUpgrade != null)
            {
                return 0;
            }
            if (x.HistoryItem.CityTechnologyUpgrade != null)
            {
                return -1;
            }
            if (y.HistoryItem.CityTechnologyUpgrade != null)
            {
                return 1;
            }

            if (x.HistoryItem.CityUpgrade != null && y.HistoryItem.CityUpgrade != null)
            {
                return 0;
            }
            if (x.HistoryItem.CityUpgrade != null)
            {
                return -1;
            }
            if (y.HistoryItem.CityUpgrade != null)
            {
                return 1;
            }

            result = y.HistoryItem.Resources.Cash.CompareTo(x.HistoryItem.Resources.Cash);
            if (result == 0)
            {
                result = y.HistoryItem.Resources.TechPoints.CompareTo(x.HistoryItem.Resources.TechPoints);
            }
            return result;
        }
    }
}
