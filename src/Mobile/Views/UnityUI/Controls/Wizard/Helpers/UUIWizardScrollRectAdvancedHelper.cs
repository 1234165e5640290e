/*
 * When a wizard step runs, scrolls a vertical ScrollRect so that the rect listed for that step
 * lines up with the viewport's top edge. Steps with no rect, or with a null rect, leave the scroll
 * as it is.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Mobile.Views.Base.Controls.Wizard;
using Assets.Mobile.Views.Base.Controls.Wizard.Clients;
using static Assets.Mobile.Views.Base.Controls.Wizard.WizardEnumsHelpers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Mobile.Views.UnityUI.Controls.Wizard.Helpers
{
	public class UUIWizardScrollRectAdvancedHelper : WizardStepClient
	{
		public Canvas Canvas;
		public ScrollRect ScrollRect;
		public List<RectTransform> Rects;

		protected override void RunImplementation(Action callback)
		{
			if (ScrollRect == null || ActiveStepIndex >= Rects.Count)
				return;

			var rect = Rects[ActiveStepIndex];

			if (rect == null)
				return;

			var contentCorners = new Vector3[4];
			ScrollRect.content.GetWorldCorners(contentCorners);

			var viewportCorners = new Vector3[4];
			ScrollRect.viewport.GetWorldCorners(viewportCorners);

			var targetCorners = new Vector3[4];
			rect.GetWorldCorners(targetCorners);

			// World-space distance the content is scrolled, less the gap between the viewport's
			// top and the target's top edge (corner 0 is bottom-left, corner 1 is top-left).
			var offset = (viewportCorners[0].y - contentCorners[0].y) - (viewportCorners[1].y - targetCorners[1].y);
			var verticalNormalizedPosition = offset / (ScrollRect.content.rect.height - ScrollRect.viewport.rect.height);

			// World offsets are divided by the canvas scale to match local rect heights. With
			// scale 1 and a scrollable height of 600, an offset of 300 gives 0.5.
			ScrollRect.verticalNormalizedPosition = Mathf.Clamp01(verticalNormalizedPosition / Canvas.transform.localScale.y);
		}
	}
}
