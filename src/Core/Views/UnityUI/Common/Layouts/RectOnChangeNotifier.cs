/*
 * Passes RectTransform dimension changes to two listener lists, one without arguments and one
 * given the new rect size. Listeners use the matching Subscribe and Unsubscribe overloads; the
 * size properties give zero until Awake caches the RectTransform.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Core.Views.UnityUI.Common.Layouts
{

	public class RectOnChangeNotifier : UIBehaviour
	{
		private event Action _onChangedSimple;
		private event Action<Vector2> _onChangedWithSize;

		public RectTransform RectTransform { get; private set; }

		public float Width => RectTransform ? RectTransform.rect.width : 0f;
		public float Height => RectTransform ? RectTransform.rect.height : 0f;
		public Vector2 Pivot => !RectTransform ? Vector2.zero : RectTransform.pivot;
		public Vector2 Size => !RectTransform ? Vector2.zero : RectTransform.rect.size;

		public void Subscribe(Action callback)
		{
			_onChangedSimple += callback;
		}

		public void Subscribe(Action<Vector2> callback)
		{
			_onChangedWithSize += callback;
		}

		public void Unsubscribe(Action callback)
		{
			_onChangedSimple -= callback;
		}

		public void Unsubscribe(Action<Vector2> callback)
		{
			_onChangedWithSize -= callback;
		}

		protected override void Awake()
		{
			RectTransform = GetComponent<RectTransform>();
		}

		protected override void OnRectTransformDimensionsChange()
		{
			// Argument-less listeners run before the size listeners.
			if (_onChangedSimple != null)
			{
				_onChangedSimple();
			}

			if (_onChangedWithSize != null)
			{
				// Uses the RectTransform cached in Awake.
				_onChangedWithSize(RectTransform.rect.size);
			}
		}
	}
}
