/*
 * Settings form view over SettingsContext; it only reports FormType.SettingsForm and inherits
 * everything else from Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Settings;

namespace Assets.Mobile.Views.Base.Forms
{
    using ViewModel = Assets.Core.ViewModel;

    public class SettingsForm : Form<SettingsContext>
    {
        public override ViewModel.FormType Type { get { return ViewModel.FormType.SettingsForm; } }
    }
}
