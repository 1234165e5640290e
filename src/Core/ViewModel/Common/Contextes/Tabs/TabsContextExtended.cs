using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.ViewModel.Common.Contextes.Tabs
{
	/// <summary>
	/// TabsContext that also remembers the tab shown before the current one, so that a tab can
	/// send the user back.
	/// </summary>
	public class TabsContextExtended : TabsContext
	{
		private int _lastIndex;

		public TabsContextExtended(params IContext[] tabs)
			: base(tabs)
		{
			OnTabIndexChange += RememberIndex;
		}

		public TabsContextExtended(params TabItem[] tabs)
			: base(tabs)
		{
			OnTabIndexChange += RememberIndex;
		}

		public int PreviousIndex { get; private set; }

		private void RememberIndex()
		{
			PreviousIndex = _lastIndex;
			_lastIndex = Index;
		}
	}
}
