/*
 * Vertical layout group that hands each of the four layout passes to the base group's axis
 * helpers, passing axis 0 for the horizontal passes, 1 for the vertical passes, and true every
 * time.
 */
namespace Assets.Core.Views.UnityUI.Common.Layouts
{
    public class VerticalGroup : Group
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
        }

        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(1, true);
        }

        public override void SetLayoutHorizontal()
        {
            SetChildrenAlongAxis(0, true);
        }

        public override void SetLayoutVertical()
        {
            SetChildrenAlongAxis(1, true);
        }
    }
}
