/*
 * Animates an inventory progress marker while a boolean is bound. The marker sprite hops between
 * the cached child slots every Duration seconds, moving backwards when the value is true and
 * forwards when it is false. Every slot is tinted and mirrored by the same value.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.UnityUI.Common.Rendering;
using Assets.Core.Views.UnityUI.Extensions.UI;
using UnityEngine;
using FliType = Assets.Core.Views.UnityUI.Extensions.UI.FliType;

namespace Assets.Mobile.Views.UnityUI.Controls.Misc
{
	public class UUIInventoryItemProgressController : BooleanBinding
	{
		public UUIImage DynamicSprite;
		public float Duration;

		private readonly List<Child> _cachedChildren = new List<Child>();

		private bool _flag;

		/// <summary>
		/// Only children that have both UUIImage and HslController become slots. DynamicSprite is
		/// appended last, so the coroutine leaves it out of the hop order.
		/// </summary>
		protected override void OnAwake()
		{
			base.OnAwake();

			_cachedChildren.Clear();

			foreach (Transform child in transform)
			{
				UUIImage image = child.GetComponent<UUIImage>();
				HslController hslController = child.GetComponent<HslController>();

				if (image == null || hslController == null)
				{
					continue;
				}

				_cachedChildren.Add(new Child { Sprite = image, HslController = hslController, Transform = child });
			}

			_cachedChildren.Add(new Child { Sprite = DynamicSprite, HslController = DynamicSprite.GetComponent<HslController>(), Transform = DynamicSprite.transform });
		}

		/// <summary>
		/// Coroutines stop before the active check, so an inactive object keeps no stale animation.
		/// </summary>
		protected override void ApplyNewValue(bool newValue)
		{
			_flag = newValue;

			StopAllCoroutines();

			if (!isActiveAndEnabled)
			{
				return;
			}

			foreach (Child child in _cachedChildren)
			{
				child.HslController.SetPreset(newValue ? 0 : 1);
				SetFlip(child.Sprite, newValue);
			}

			StartCoroutine(SwitchSprite());
		}

		private void SetFlip(UUIImage image, bool flag)
		{
			image.SetFlip(flag ? FliType.None : FliType.Horizontal);
		}

		/// <summary>
		/// The loop only skips Count - 1, the DynamicSprite entry. With 3 slots, false cycles 0, 1,
		/// 2, 0 and true cycles 2, 1, 0, 2.
		/// </summary>
		private IEnumerator SwitchSprite()
		{
			int index = !_flag ? 0 : _cachedChildren.Count - 2;
			int step = !_flag ? 1 : -1;
			while (true)
			{
				yield return new WaitForSeconds(Duration);

				for (int i = 0; i < _cachedChildren.Count - 1; i++)
				{
					if (i != index)
					{
						continue;
					}

					DynamicSprite.transform.SetParent(_cachedChildren[i].Transform);
					DynamicSprite.transform.localPosition = Vector3.zero;
				}

				index += step;

				if (_flag)
				{
					if (index < 0)
					{
						index = _cachedChildren.Count - 2;
					}
				}
				else
				{
					if (index % (_cachedChildren.Count - 1) == 0)
					{
						index = 0;
					}
				}
			}
		}

		internal class Child
		{
			public UUIImage Sprite;
			public HslController HslController;
			public Transform Transform;
		}
	}
}
