using Assets.Mobile.ViewModel.Nords.Forms.ScientificCenter;
using Assets.Mobile.Views.NGUI.Extensions.Bindings.UI;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Nords.Forms
{
    /// <summary>
    /// Keeps the separator sized to the target widget plus a fixed offset, and refreshes the
    /// virtual layout whenever the target resizes.
    /// </summary>
    public class NordsScientificCenterForm : Form<NordsScientificCenterContext>
    {
        public UIWidget Target;
        public UIWidget Separator;

        public VirtualLayoutBinding Layout;
        public int Offset = 100;

        public override FormType Type
        {
            get { return FormType.ScientificCenterForm; }
        }

        public void Start()
        {
            // Runs once before subscribing, so the separator is correct even if the target never
            // changes size.
            OnTargetSizeChanged();
            if (Target)
            {
                Target.OnSizeChanged += OnTargetSizeChanged;
            }
        }

        private void OnTargetSizeChanged()
        {
            if (Separator)
            {
                // Example: a target 200 high with Offset 100 gives a separator 300 high. This
                // dereferences Target without a check, so a separator needs a target.
                Separator.height = Target.height + Offset;
            }
            if (Layout)
            {
                Layout.UpdateContext();
            }
        }
    }
}
