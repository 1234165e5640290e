/*
 * Lays out one chat line: the name at its preferred width, then the message filling the rest after
 * Spacing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Mobile.Views.UnityUI.Controls.Misc
{
	public class UUIMiniChatItemSizeSetter : MonoBehaviour, ILayoutController, ILayoutGroup
	{
		public Text Name;
		public Text Message;
		public float Spacing = 12f;

		public void SetLayoutHorizontal()
		{
		}

		/// <summary>
		/// A left-centre pivot makes the name grow to the right. The message's left offset starts
		/// where the name ends, and its right offset stays at the parent's edge.
		/// </summary>
		public void SetLayoutVertical()
		{
			if (Name == null || Message == null)
			{
				return;
			}

			Name.rectTransform.pivot = new Vector2(0, 0.5f);
			Message.rectTransform.pivot = new Vector2(0, 0.5f);

			Name.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Name.preferredWidth);
			Message.rectTransform.offsetMin = new Vector2(Name.preferredWidth + Spacing, 0);
			Message.rectTransform.offsetMax = new Vector2(0, 0);
		}
	}
}
