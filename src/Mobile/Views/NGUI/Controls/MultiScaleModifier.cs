/*
 * Shrinks a group of widgets to the smallest scale that any target needs. Refresh measures only
 * Targets first. It then applies that one scale to Targets and DependentWidgets alike, using
 * directed or uniform scaling depending on DirectedScale.
 */
using System.Collections.Generic;
using UnityEngine;

// ReSharper disable once CheckNamespace

namespace Assets.Mobile.Views.NGUI.Controls
{
	[ExecuteInEditMode]
	public class MultiScaleModifier : ScaleModifier
	{
		private bool _useOnlyTarget;
		
		public List<UIWidget> Targets = new List<UIWidget>();
		public List<UIWidget> DependentWidgets = new List<UIWidget>();
		public bool DirectedScale;

		protected override void Refresh()
		{
			_useOnlyTarget = true;
			// Starting at 1 caps the result: targets wanting 0.8 and 1.2 give 0.8, and targets
			// that all want more than 1 give 1.
			var minScale = 1f;
			foreach (var target in GetWidgets())
			{
				var scale = CalculateScaleValue(target);
				minScale = minScale > scale ? scale : minScale;
			}
			ScaleValue = minScale;
			_useOnlyTarget = false;

			foreach (var dependentWidget in GetWidgets())
			{
				if (dependentWidget == null)
					continue;

				var coefficient = dependentWidget.GetComponent<ScaleAdditionalCoefficient>();
				// The extra coefficient applies only when shrinking, e.g. 0.8 with coefficient 0.9
				// becomes 0.72.
				var dependantScale = coefficient != null && ScaleValue < 1 ? ScaleValue * coefficient.Coefficient : ScaleValue;

				if (DirectedScale)
					SetDirectedScale(dependentWidget, dependantScale);
				else
					SetScale(dependentWidget, dependantScale);
			}
		}

		protected override IEnumerable<UIWidget> GetWidgets()
		{
			foreach (var widget in Targets)
				yield return widget;

			if (_useOnlyTarget)
				yield break;

			foreach (var widget in DependentWidgets)
				yield return widget;
		}
	}
}
