/*
 * Each frame, watches for the Escape or Menu key. A press opens a localized Yes/No exit
 * confirmation. Answering Yes calls the Android activity method "CustomOnPause" and then quits the
 * application.
 */
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;

using UnityEngine;

namespace Assets.Core.Views.Base.Common.Buttons
{
    public class BackButtonLogic : MonoBehaviour
    {
        /// <summary>
        /// Any answer other than Yes leaves the application running.
        /// </summary>
        private static void OnQuitAnswerDialog(DialogResult result)
        {
            if (result == DialogResult.Yes)
            {
                AndroidCallsHelper.CallMethodFromActivity("CustomOnPause");
                Application.Quit();
            }
        }

        #region Public

        protected void Update()
        {
            if (!Input.GetKeyDown(KeyCode.Escape) && !Input.GetKeyDown(KeyCode.Menu))
            {
                return;
            }

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popup-exitGameConfirmation"),
                                                DialogResult.Yes | DialogResult.No,
                                                callback: OnQuitAnswerDialog,
                                                buttonColor: ButtonColor.Red);
        }

        #endregion
    }
}
