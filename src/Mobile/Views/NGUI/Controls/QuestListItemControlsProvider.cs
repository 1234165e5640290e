/*
 * Exposes the reward button widget of a quest list item to other code.
 */
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls
{
	public class QuestListItemControlsProvider : MonoBehaviour
	{
		public UIWidget RewardButton;
	}
}
