/*
 * Expands one trophy Parameters into a list of item contexts. Plain parameters become a single
 * item that cannot be selected. When a Selectable list exists, each alternative becomes a
 * selectable item whose click calls OnBonusSelected. That handler keeps at most one item selected
 * and records the chosen id in SelectedBonusId.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.Mobile.ViewModel.Base.Controls.TrophyItems
{
	public class SelectableTrophyItemGroupContext : SimpleContext, ISettableContext2<Parameters>
	{
		public readonly ContextList<SelectableTrophyItemContext> SelectableTrophyGroups = new ContextList<SelectableTrophyItemContext>();
		/// <summary>
		/// This becomes true only when the selectable branch is enumerated, and it is never reset
		/// to false here. Because the generator is lazy, it is set while the sequence is iterated,
		/// not when GetSelectableTrophyItems is called.
		/// </summary>
		public bool IsSelectable;

		public int? SelectedBonusId { get; private set; }

		public void Set(UserReadGuard user, Parameters value)
		{
			SelectableTrophyGroups.Set(user, GetSelectableTrophyItems(value));
		}

		private void OnBonusSelected(int id)
		{
			// Every item is cleared first, so only the clicked one can end up selected.
			foreach (var tg in this.SelectableTrophyGroups)
			{
				tg.UnSelect();
			}

			// The id is stored even if no item with that id is found.
			this.SelectedBonusId = id;
			{
				var trophyGroup = this.SelectableTrophyGroups.List.FirstOrDefault(tg => tg.Id == id);
				if (trophyGroup != null)
				{
					trophyGroup.Select();
				}
			}
		}

		private IEnumerable<SelectableTrophyItemContext.SelectableParams> GetSelectableTrophyItems(Parameters parameters)
		{
			if (parameters == null)
			{
				// Null parameters yield an empty list.
				yield break;
			}

			if (parameters.Selectable == null)
			{
				yield return new SelectableTrophyItemContext.SelectableParams()
				{
					TrophyParams = parameters, 
					IsLastInGroup = true, 
					IsSelectable = false
				};
			}
			else
			{
				IsSelectable = true;
				// Position flags for three alternatives: i=0 is first, i=2 is last, and i=1 is
				// neither.
				for (int i = 0; i < parameters.Selectable.Count; i++)
				{
					yield return new SelectableTrophyItemContext.SelectableParams()
					{
						TrophyParams = parameters.Selectable[i],
						IsFirstInGroup = i == 0,
						IsLastInGroup = i == parameters.Selectable.Count - 1,
						IsSelectable = true,
						OnClicked = this.OnBonusSelected
					};
				}
			}
		}
	}
}
