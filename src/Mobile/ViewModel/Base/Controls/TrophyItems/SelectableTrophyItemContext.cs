/*
 * A trophy item that can be one of several alternatives in a group. Set copies the group flags and
 * attaches the caller's click handler. OnClick passes this item's Id to that handler when the item
 * is selectable, and otherwise uses the base click behaviour. Select and UnSelect toggle
 * IsSelected.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.Mobile.ViewModel.Base.Controls.TrophyItems
{
	public class SelectableTrophyItemContext : TrophyItemRegularContext, ISettableContext2<SelectableTrophyItemContext.SelectableParams>
	{
		public readonly BoolProperty IsSelected = new BoolProperty();
		public readonly BoolProperty IsSelectable = new BoolProperty();
		public readonly BoolProperty IsLastInGroup = new BoolProperty();
		public readonly BoolProperty ShowOrLabel = new BoolProperty();

		private event System.Action<int> Clicked;

		public int Id { get; private set; }

		public struct SelectableParams
		{
			public Parameters TrophyParams;
			public bool IsFirstInGroup;
			public bool IsLastInGroup;
			public bool IsSelectable;
			public System.Action<int> OnClicked;
		}

		public void Set(UserReadGuard user, SelectableParams value)
		{
			base.Set(user, value.TrophyParams);

			Id = value.TrophyParams.SelectableId;
			IsLastInGroup.Set(value.IsLastInGroup);
			IsSelectable.Set(value.IsSelectable);
			// Each Set call adds the handler, and nothing here removes it.
			this.Clicked += value.OnClicked;
			// The "or" label appears on every selectable item except the first. With three
			// alternatives, the first gets false and the second and third get true.
			ShowOrLabel.Set(value.IsSelectable && !value.IsFirstInGroup);
		}

		public void OnClick()
		{
			// A selectable item with no handler falls back to the base click.
			if ((bool)IsSelectable && this.Clicked != null)
			{
				this.Clicked(Id);
			}
			else
			{
				base.OnClick();
			}
		}

		public void Select()
		{
			SetSelectionState(true);
		}

		public void UnSelect()
		{
			SetSelectionState(false);
			// UnSelect also hides the "or" label, and Select does not bring it back.
			ShowOrLabel.Set(false);
		}

		private void SetSelectionState(bool state)
		{
			IsSelected.Set(state);
		}
	}
}
