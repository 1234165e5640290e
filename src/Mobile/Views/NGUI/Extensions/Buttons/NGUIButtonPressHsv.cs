/*
 * Turns NGUI press and drag messages into StateController states: a press or a drag back over the
 * object sets Active, and a release or a drag out sets Normal. The state goes to Target and, when
 * Recursively is set, to every StateController below this transform, always with a tween.
 */
using Assets.Core.Views.Base.Common.Buttons;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Buttons
{
	[ExecuteInEditMode][AddComponentMenu("Braredex/Buttons/NGUI Button Press HSV")]
	public class NGUIButtonPressHsv : MonoBehaviour
	{
		#region Fields

		public StateController Target;

		public bool Recursively;

		[System.NonSerialized]
		public Collider Collider;

		/// <summary>
		/// Allow to pass drag event without deactivating NGUI button rendering
		/// </summary>
		public bool ProcessDrag = true;

		#endregion Fields

		#region Implementation

		protected void Start()
		{
			if (Target == false)
				Target = GetComponent<StateController>();

			var widget = GetComponent<UIWidget>();
			if (widget)
			{
				// Auto-resizing keeps the box collider, and so the press area, matched to the
				// widget's size.
				widget.autoResizeBoxCollider = true;
				widget.ResizeCollider();
			}
		}



		protected void OnDestroy()
		{
			if ( Collider )
			{
				DestroyImmediate( Collider );
			}
		}


		protected virtual void OnPress(bool isPressed)
		{
			// The state changes only when the touch is currently over this object.
			if (UICamera.currentTouch.current == gameObject)
			{
				SetPressingState( isPressed ? ChangableState.Active : ChangableState.Normal );
			}
		}

		protected virtual void OnDragOver()
		{
			if ( !ProcessDrag) return;

			// ProcessDrag gates only the drag-over case. Dragging out always returns to Normal
			// when the press started here.
			if (UICamera.currentTouch.pressed == gameObject)
			{
				SetPressingState( ChangableState.Active );
			}
		}

		protected virtual void OnDragOut()
		{
			if (UICamera.currentTouch.pressed == gameObject)
			{
				SetPressingState( ChangableState.Normal );
			}
		}

		#endregion Implementation


		public void SetPressingState( ChangableState state )
		{
			if (Target != null)
			{
				Target.SetStateAndForceTweenState( state, true );
			}

			if ( Recursively )
			{
				SetRecursively(transform, state);
			}
		}

		/// <summary>
		/// Walks all descendants depth first. The root itself is skipped because Target covers it.
		/// </summary>
		protected void SetRecursively(Transform tr, ChangableState state)
		{
			foreach ( Transform child in tr )
			{
				var button = child.GetComponent<StateController>();
				if (button)
				{
					button.SetStateAndForceTweenState( state, true );
				}

				SetRecursively( child, state );
			}
		}
	}
}
