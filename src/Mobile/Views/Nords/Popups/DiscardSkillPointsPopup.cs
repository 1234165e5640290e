using Assets.Mobile.ViewModel.Nords.Popups;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.Views.Base.Bindings;
using Assets.Mobile.Views.NGUI.Extensions.Popups;

namespace Assets.Mobile.Views.Nords.Popups
{
    /// <summary>
    /// Popup for discarding skill points, bound to its own context type.
    /// </summary>
    internal class DiscardSkillPointsPopup : Popup<DiscardSkillPointsPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.DiscardSkillPointsPopup; }
        }
    }


    /// <summary>
    /// Item description popup that uses the base layout for top and bottom alignment and lays
    /// itself out beside the target for left and right.
    /// </summary>
    public class NordsItemDescriptionPopup : NGUIItemDescriptionPopup
    {
        protected override void Preparation()
        {
            if (Specification.Align == BaseDescriptionPopupBinding.Alignes.Bottom)
            {
                // With the popup below the target, the text grows downward from its top edge.
                Label.pivot = UIWidget.Pivot.Top;
                base.Preparation();
            }
            else if (Specification.Align == BaseDescriptionPopupBinding.Alignes.Top)
            {
                // With the popup above the target, the text grows upward from its bottom edge.
                Label.pivot = UIWidget.Pivot.Bottom;
                base.Preparation();
            }
            else
            {                                
                Label.text = Specification.Text;

                var containerWidget = GetComponent<UIWidget>();

                // True for left alignment; every other value that reaches this branch is laid out
                // as right alignment.
                bool aligninig = Specification.Align == BaseDescriptionPopupBinding.Alignes.Left;
                // One horizontal edge anchors to the target widget and the other to this popup's
                // own widget, so the container spans the gap on the requested side.
                Container.leftAnchor.target = !aligninig ? Specification.TargetWidget.transform : containerWidget.transform;
                Container.rightAnchor.target =  aligninig ? Specification.TargetWidget.transform : containerWidget.transform;
                Container.leftAnchor.relative = (Specification.Align != BaseDescriptionPopupBinding.Alignes.Left) ? 1.0f : 0.0f;
                Container.rightAnchor.relative = (Specification.Align != BaseDescriptionPopupBinding.Alignes.Left) ? 1.0f : 0.0f;

                // Insets the container by BorderPadding on both sides.
                Container.leftAnchor.absolute = BorderPadding;
                Container.rightAnchor.absolute = -BorderPadding;

                // The pivot faces the anchored target edge, so the text grows away from the
                // target.
                Container.pivot = !aligninig ? UIWidget.Pivot.Left : UIWidget.Pivot.Right;
                Label.pivot = Container.pivot;

                // Only the vertical position follows the target. The horizontal position comes
                // from the anchors.
                Container.transform.localPosition = new UnityEngine.Vector3(0.0f, TargetWorldPosition.y);
                Label.transform.localPosition = UnityEngine.Vector3.zero;
            }
        }
    }

}
