/*
 * Handles the back or menu key on the main scene, acting on the first case that applies. An active
 * waiting view, or a popup closed by the press, consumes the key. Next, an open forms chain steps
 * back. Inside a sector, a confirmation box offers to quit. Otherwise the global map leaves tower
 * mode or opens the sector. Start requires MainView to be assigned.
 */
using System;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.Views.Base.Common;
using Assets.Core.Dependencies.Utility;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Managers;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.MainScene
{
	/// <summary>
	/// Реагирует на кнопку назад
	/// </summary>
	public class NativeInputHandler : MonoBehaviour
	{
		public MainSceneView MainView;

        protected virtual bool MustUpdate()
        {
            return Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Menu);
        }

		protected void Start()
		{
			if (MainView == null)
			{
				throw new Exception("NativeInputHandler. MainSceneView required!");
			}
		}

		protected void Update()
		{
			if (!MustUpdate())
			{
				return;
			}

			// Short-circuiting means CloseOpenedPopupOnBackClick runs only when the waiting view
			// is inactive. It receives MainView's GetDoNotClosePopups result.
			if ((bool)AppViewModel.WaitingView.Active || AppViewModel.CloseOpenedPopupOnBackClick(MainView.GetDoNotClosePopups()))
			{
				return;
			}
			
			if (AppViewModel.Forms.FormsChainOpened.Value)
			{
				AppViewModel.Forms.OpenPrevious();
				return;
			}

		    if ((bool)AppViewModel<MainSceneManager>.Impl.Context.SectorActive)
			{
				// In a sector, back asks before quitting.
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("popup-exitGameConfirmation"),
						DialogResult.Yes | DialogResult.No,
						callback: result =>
						{
							if (result == DialogResult.Yes)
							{
								AndroidCallsHelper.CallMethodFromActivity("CustomOnPause");
								Application.Quit();
							}
						},
					buttonColor: ButtonColor.Red
				);
				return;
			}

			var globalMap = AppViewModel<MainSceneManager>.Impl.Context.GlobalMap;
			// Map modes other than Towers and Normal ignore the key.
			switch (globalMap.GlobalMapMode.Value)
			{
				case BaseGlobalMapContext.GlobalMapStates.Towers:
					globalMap.InvertMapMode();
					break;
				case BaseGlobalMapContext.GlobalMapStates.Normal:
					AppViewModel<MainSceneManager>.Impl.OpenSector();
					break;
			}
		}
	}
}
