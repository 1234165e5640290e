/*
 * Tracks a vertical scroll offset and, once the app model is active, records a Y value from the
 * static tree data chosen by TreeType. Update copies the y of the UIPanel clip offset into
 * CurrentOffset each frame, or the y of the UIWidget local position when there is no panel, and
 * then runs ModelTest.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls
{
    public class TechTreeElementCount : MonoBehaviour
    {
        public string TreeType = "none";

        public float ElementCount;

        public float CurrentOffset;

		private UIPanel _panel;

		private UIWidget _widget;

		protected void Start()
		{
			// The widget is looked up only when no panel exists, so a panel takes precedence.
			_panel = gameObject.GetComponent<UIPanel>();
			if (_panel == null)
			{
				_widget = gameObject.GetComponent<UIWidget>();
			}
		}

        protected void Update()
		{
		    if (_panel != null)
			{
				CurrentOffset = _panel.clipOffset.y;
			}
			else if (_widget != null)
			{
				CurrentOffset = _widget.transform.localPosition.y;
			}
			ModelTest();
		}

		protected void ModelTest()
		{
			// Once ElementCount is positive, the scan never runs again. Until the model is active,
			// it is retried every frame.
			if (!AppModel.IsActive || ElementCount > 0f)
			{
				return;
			}
			var minY = 0;
			if (TreeType == "TechTree")
			{
				foreach (TreeElement element in StaticData.Current.TechnologyTreeData)
				{
					// minY stays 0, so the last element with Y above 0 wins; ElementCount holds the
					// last such Y in iteration order, not necessarily the largest.
					if (element.Y > minY)
					{
						ElementCount = element.Y;
					}
				}
				return;
			}
			// Any TreeType other than TechTree or SkillTree leaves ElementCount at zero.
			if (!(TreeType == "SkillTree"))
			{
				return;
			}
			foreach (TreeElement element in StaticData.Current.SkillTreeData)
			{
				if (element.Y > minY)
				{
					ElementCount = element.Y;
				}
			}
		}
	}
}
