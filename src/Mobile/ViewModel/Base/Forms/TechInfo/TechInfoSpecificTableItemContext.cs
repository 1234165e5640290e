/*
 * Bindable row of a tech-info table: a property name plus current and next integer values, copied
 * in from a plain State object by Set.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.TechInfo
{
	public class TechInfoSpecificTableItemContext : SimpleContext, ISettableContext<TechInfoSpecificTableItemContext.State>
	{
		public readonly StringProperty PropertyName = new StringProperty();

		public readonly IntProperty Current = new IntProperty();

		public readonly IntProperty Next = new IntProperty();

		public class State
		{
			public string PropertyName;

			public int Current;

			public int Next;
		}

		/// <summary>
		/// Copies all three State fields in one call; a null state throws on the first read.
		/// </summary>
		public void Set(State state)
		{
			PropertyName.Set(state.PropertyName);
			Current.Set(state.Current);
			Next.Set(state.Next);
		}
	}
}
