/*
 * Resets the sibling scroll view's position once on Start, and again at the end of each frame in
 * which this object becomes enabled.
 */
using System;
using System.Collections;
using Assets.Mobile.Views.NGUI.Extensions.UI;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls
{
	public class ResetPositionOnEnable : MonoBehaviour
	{
		[NonSerialized]
		private UIScrollView _scrollView;

		public void Awake()
		{
			_scrollView = GetComponent<UIScrollView>();
			// Falls back to the ScrollView component; if neither component exists, Awake throws.
			_scrollView = _scrollView ?? GetComponent<ScrollView>();

			if (_scrollView == null)
			{
				throw new NullReferenceException("ResetPositionOnEnable: Cant find UIScrollView on GameObject");
			}
		}

		public void Start()
		{
			if (_scrollView != null)
			{
				_scrollView.ResetPosition();	
			}
		}

		public void OnEnable()
		{
			if (_scrollView == null)
			{
				return;
			}

			StartCoroutine(ResetPosition());
		}

		IEnumerator ResetPosition()
		{
			// The reset waits until the frame has finished rendering.
			yield return new WaitForEndOfFrame();
			_scrollView.ResetPosition();
		}
	}
}
