/*
 * Binds to a collection and adjusts the grid's items per line whenever the collection's item count
 * changes.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Mobile.Views.NGUI.Extensions.Layouts;

namespace Assets.Mobile.Views.NGUI.Controls
{
	public class DrawingsGridModifier : Binding
	{
		private GridLayout _gridLayout;
		private Collection _drawings;

		protected override void Bind()
		{
			_gridLayout = GetComponent<GridLayout>();
			_drawings = FindCollection(Path) as Collection;
			if (_drawings != null)
			{
				_drawings.OnItemsChanged += OnChange;
			}
		}

		protected override void Unbind()
		{
			if (_drawings != null)
			{
				_drawings.OnItemsChanged -= OnChange;
			}
		}

		protected override void OnChange()
		{
			if (_drawings == null)
			{
				return;
			}
			var count = _drawings.Count;
			// Counts divisible by 4 give four per line and counts divisible by 6 give three per
			// line, with the second test winning. For example, 12 gives 3 and 8 gives 4. Any other
			// count keeps the previous value.
			if (count % 4 == 0)
			{
				_gridLayout.MaxPerLine = 4;
			}
			if (count % 6 == 0)
			{
				_gridLayout.MaxPerLine = 3;
			}
			base.OnChange();
		}
	}
}
