/*
 * Shows a battle unit's troop count, losses and progress bar, plus mutant and red icons and a side
 * colour. SetStaticParams sets the icons and colour, SetParams refreshes the numbers on each count
 * change, and ShowLoses reveals the losses panel only when units were lost.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.Views.Base.Common.UI;
using UnityEngine;

namespace Assets.Mobile.Views.Nords.Controls.Battleground
{
	public class BattleUnitUiController : MonoBehaviour
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(BattleUnitUiController));

		public TextMeshMultiText Count;
		public TextMeshMultiText Loses;
		public NativeSpriteProgressBar ProgressBar;
		public SpriteRenderer UnknowCountForeground;
		public SpriteRenderer MutantIcon;
		public SpriteRenderer RedIcon;

		public GameObject LosesGameObject;

		public Color OurColor;
		public Color EnemyColor;

		private long _loses;

		public void SetStaticParams(bool isMutant, bool isRed, bool isEnemy)
		{
			if (MutantIcon)
			{
				MutantIcon.gameObject.SetActive(isMutant);

			}
			else
			{
				Log.Error("MutantIcon is null");
			}

			if (RedIcon)
			{
				RedIcon.gameObject.SetActive(isRed);
			}
			else
			{
				Log.Error("RedIcon is null");
			}

			ProgressBar.Foreground.color = isEnemy ? EnemyColor : OurColor;
		}

		public void SetParams(long current, long init)
		{
			// Losses are init minus current; for example 120 and 90 give 30.
			_loses = init - current;
			// An init of zero or less means the count is unknown: the text shows ??/??, the
			// unknown foreground appears, and the bar is left unchanged, which also avoids
			// dividing by zero.
			var countIsKnown = init > 0;
			if (UnknowCountForeground)
			{
				UnknowCountForeground.gameObject.SetActive(!countIsKnown);
			}
			if (Count)
			{
				Count.SetText(!countIsKnown ? "??/??" : string.Format("{0}/{1}", FormatHelper.FormatNumber(current), FormatHelper.FormatNumber(init)));
			}
			if (Loses)
			{
				Loses.SetText(FormatHelper.FormatNumber(_loses));
			}
			if (ProgressBar)
			{
				if (countIsKnown)
				{
					// For example 30 remaining of 120 gives 0.25.
					ProgressBar.SetProgress((float)current / init);
				}
			}
		}

		public void ShowLoses()
		{
			if (_loses > 0)
			{
				LosesGameObject.SetActive(true);
			}
		}

	}
}
