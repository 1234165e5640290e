/*
 * Feeds a stepped progress bar. It shows the collected total as a whole number and one marker per
 * step threshold after a leading zero marker. The fill value comes from `GlobalEventsHelper` using
 * the thresholds and the total.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using System.Collections.Generic;
using System.Linq;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm
{
    public class AllianceMissionProgressContext : SimpleContext
    {
        public readonly StringProperty  TotalCollected = new StringProperty();
        public readonly DoubleProperty  ProgressValue = new DoubleProperty();

        public readonly ContextList<AllianceMissionProgressItemContext>     RangeItemsList = new ContextList<AllianceMissionProgressItemContext>();

        public void Set(List<double> values, double currentValue, int stepNumber)
        {
            // The fractional part is dropped for both display and fill, e.g. 1234.9 becomes 1234.
            var intVal                  = (int) currentValue;
            TotalCollected.Set(intVal);

            // `GetCollection` is an iterator, so its markers are produced when
            // `RangeItemsList.Set` enumerates it.
            RangeItemsList.Set(GetCollection(values));

            ProgressValue.Set(GlobalEventsHelper.GetRangeProgressValue(values,intVal));
        }

        public IEnumerable<AllianceMissionProgressItemContext.Params> GetCollection(List<double> values)
        {
            // An empty threshold list gives -1 here, so only the zero marker is produced.
            var lastIndex               = values.Count - 1;

            // The leading zero marker makes the count one more than the thresholds; e.g. [100,
            // 500] gives 0 (First), 100 (Middle, with separator) and 500 (Last, no separator).
            yield return new AllianceMissionProgressItemContext.Params
            {
                RangeValue              = 0,
                PositionInList          = AllianceMissionProgressItemContext.ProgressItemType.First,
                ShowSeparator           = false
            };

            for (var i = 0; i < values.Count; i++)
            {
                yield return new AllianceMissionProgressItemContext.Params
                {
                    RangeValue          = values[i],
                    PositionInList      = i == lastIndex ? AllianceMissionProgressItemContext.ProgressItemType.Last :
                                                         AllianceMissionProgressItemContext.ProgressItemType.Middle,
                    ShowSeparator       = i != lastIndex
                };
            }
        }
    }
}
