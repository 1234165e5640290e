/*
 * Drives a wizard step that points the sector camera at a target, either at once or after an
 * outside move. In MoveDirectly mode RunImplementation starts a coroutine that waits SkipFrames
 * frames, calls OnMove, then tweens the camera; when the tween ends it runs the step callback and
 * places the popup or clicker arrow. In WaitForEvent mode the callback is stored, SubscribeDrag is
 * called, and the callback runs later through HandleExternalMoving, which derived classes can
 * call. The clicker arrow lives in one ClickerHelper per client and is removed after ten seconds
 * or when no wizard runs.
 */
using System.Collections;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Clients
{
	public abstract class WizardStepSectorMoveClient : WizardStepClient
	{
		public enum BehaviorType
		{
			MoveDirectly,
			WaitForEvent
		}

		protected const string ArrowPrefabPath = "Prefabs/Wizard/ClickerArrow";

		public BehaviorType Behavior;

		public GameObject TargetObject;
		public bool TargetIsClicker;

		/// <summary>
		/// Frames RunCallback yields before moving: 0 moves on the coroutine's first step, and 2
		/// waits two frames.
		/// </summary>
		public int SkipFrames = 1;

		// Direct move only

		public bool TweenZoom;
		public float TargetZoomValue;

		protected virtual GameObject target
		{
			get { return TargetObject; }
		}

		private ClickerHelper _clicker;
		private System.Action _callback;

		/// <summary>
		/// Added to the clicker object to hold the spawned arrow. OnClick only removes the arrow;
		/// the WizardPopupClickHandler set in SetUpClicker carries the Next action.
		/// </summary>
		public class ClickerHelper : MonoBehaviour
		{
			public GameObject Arrow;
			[HideInInspector]
			public WizardPopupClickHandler ClikHandler;

			public void OnClick()
			{
				DestroyArrow();
			}

			public void DestroyArrow()
			{
				if (Arrow != null)
				{
					DestroyImmediate(Arrow);
				}
			}
		}

		protected abstract IDraggableCamera SectorDragCamera { get; }
		protected abstract SectorContext Context { get; }
		protected abstract void SetTarget();
		protected abstract GameObject GetClickerObj();

		protected virtual void SubscribeDrag()
		{
		}

		protected virtual void UnsubscribeDrag()
		{
		}

		protected virtual void OnMove()
		{

		}

		protected override void RunImplementation(System.Action callback)
		{
			switch (Behavior)
			{
				case BehaviorType.MoveDirectly:
					StartCoroutine(RunCallback(callback));
					break;
				case BehaviorType.WaitForEvent:
					_callback = callback;
					SubscribeDrag();
					break;
			}
		}

		protected override void ProcessIfNoWizards()
		{
			DestroyClickerArrow();
		}

		/// <summary>
		/// Depth-first search: checks tr's direct children by name first, then recurses into each
		/// child in order. Returns the first match, or null when nothing matches or the root is
		/// null.
		/// </summary>
		protected Transform GetChildByName(Transform tr, string n)
		{
			if (tr == null)
			{
				return null;
			}
			var output = tr.FindChild(n);
			if (output != null)
			{
				return output;
			}
			foreach (Transform el in tr)
			{
				output = GetChildByName(el.transform, n);
				if (output != null)
				{
					return output;
				}
			}
			return null;
		}

		protected void HandleExternalMoving(GameObject targetObject)
		{
			// Drag handling is unsubscribed even for a null target; in that case the callback is
			// not run and the popup is not placed.
			UnsubscribeDrag();
			if (targetObject == null)
			{
				return;
			}
			Context.OnSectorMoveStarted();
			TargetObject = targetObject;
			// The callback was stored by RunImplementation in WaitForEvent mode. The popup is
			// placed after it runs, against the new TargetObject.
			_callback();
			ProcessPopupPosition();
		}

		protected virtual Vector3 GetPosition()
		{
			Vector3 cameraPos = SectorDragCamera.GetCamera().transform.position;
			// World-space offset from the camera to TargetObject, not to the overridable target
			// property.
			return TargetObject.transform.position - cameraPos;
		}

		private IEnumerator RemoveArrowWithDelay()
		{
			// The arrow lasts ten seconds unless SetUpClicker restarts this coroutine.
			yield return new WaitForSeconds(10);
			DestroyClickerArrow();
		}

		protected virtual void ProcessPopupPosition()
		{
			// Either attaches the arrow to the object from GetClickerObj, skipping it when that
			// returns null, or lets the subclass place the popup through SetTarget.
			if (TargetIsClicker)
			{
				var clickerObj = GetClickerObj();
				if (clickerObj != null)
				{
					SetUpClicker(clickerObj);
				}
			}
			else
			{
				SetTarget();
			}
		}

		protected virtual void Move(System.Action callback)
		{
			if (SectorDragCamera == null)
			{
				return;
			}

			// Converts the target's world position into the camera parent's local space so it
			// matches the camera's localPosition. z keeps the camera's current depth, so only x
			// and y change.
			var translatedPosition = SectorDragCamera.GetTransform().parent.worldToLocalMatrix.MultiplyPoint3x4(target.transform.position);
			translatedPosition.z = SectorDragCamera.GetTransform().localPosition.z;

			// The callback and popup placement run only when the tween completes. With no camera,
			// Move returns early and the callback never runs.
			SectorDragCamera.MoveCameraWithTweener(translatedPosition, () =>
			{
				callback();
				ProcessPopupPosition();
			}, TweenZoom, TargetZoomValue);
		}

		private IEnumerator RunCallback(System.Action callback)
		{
			if (SectorDragCamera == null)
			{
				yield break;
			}

			for (var i = 0; i < SkipFrames; i++)
			{
				yield return null;
			}
			OnMove();
			Move(callback);
		}

		private void SetUpClicker(GameObject clickerObject)
		{
			// The prefab is loaded on every call; if the prefab or the clicker object is missing,
			// nothing happens.
			var prefab = Resources.Load<GameObject>(ArrowPrefabPath);
			if (prefab == null || clickerObject == null)
			{
				return;
			}

			if (_clicker != null)
			{
				// Reuse existing arrow
				if (_clicker != null)
				{
					// StopAllCoroutines stops every coroutine started by this component, not only
					// the old timer.
					StopAllCoroutines();
					StartCoroutine(RemoveArrowWithDelay());
				}
				return;
			}
			else
			{
				// ClickerHelper is added once. An existing click handler on the object is reused
				// and set to the Next popup action.
				_clicker = clickerObject.AddComponent<ClickerHelper>();
				_clicker.ClikHandler = clickerObject.GetOrAddComponent<WizardPopupClickHandler>();
				_clicker.ClikHandler.Action = (int) WizardPopupActionTypes.Next;
			}

			_clicker.Arrow = clickerObject.AddChildWithInit(prefab);
			var ctr = _clicker.Arrow.transform;
			ctr.localScale = Vector3.one;
			// The arrow sits 100 local units above the clicker at unit scale.
			ctr.localPosition = new Vector3(0, 100, 0);

			StartCoroutine(RemoveArrowWithDelay());
		}

		private void DestroyClickerArrow()
		{
			if (_clicker != null)
			{
				// The helper is kept so later calls reuse it; only the arrow object is destroyed.
				_clicker.DestroyArrow();
			}
		}
	}
}
