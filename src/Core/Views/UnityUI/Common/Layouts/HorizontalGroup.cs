/*
 * Group that lays its children out left to right: both axes are handled with isVertical false, so
 * x is the main axis where sizes add up, and y is the cross axis where each child is sized to fit.
 * The base horizontal pass runs first to rebuild the child list before any totals are computed,
 * and the vertical passes reuse that list.
 */
namespace Assets.Core.Views.UnityUI.Common.Layouts
{
    public class HorizontalGroup : Group
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, false);
        }

        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(1, false);
        }

        public override void SetLayoutHorizontal()
        {
            SetChildrenAlongAxis(0, false);
        }

        public override void SetLayoutVertical()
        {
            SetChildrenAlongAxis(1, false);
        }
    }
}
