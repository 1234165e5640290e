/*
 * Represents one marker on the mission progress bar: its formatted threshold, whether a separator
 * follows it, and its position type as an integer for the view.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm
{
    public class AllianceMissionProgressItemContext : SimpleContext, ISettableContext<AllianceMissionProgressItemContext.Params>
    {
        public readonly BoolProperty        ShowSeparator = new BoolProperty();
        public readonly StringProperty      RangeValue = new StringProperty();

        public readonly IntProperty         ProgressItemTypeId = new IntProperty();

        public struct Params
        {
            public double RangeValue;
            public ProgressItemType PositionInList;
            public bool ShowSeparator;
        }

        public void Set(Params data)
        {
            RangeValue.Set(FormatHelper.FormatNumber(data.RangeValue, 1000));
            ShowSeparator.Set(data.ShowSeparator);
            // The integer is the enum position (First 0, Middle 1, Last 2), so reordering
            // `ProgressItemType` changes the ids the view receives.
            ProgressItemTypeId.Set((int) data.PositionInList);
        }


        public enum ProgressItemType
        {
            First,
            Middle,
            Last
        }
    }
}
