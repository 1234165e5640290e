using System;
using System.Collections.Generic;

namespace Assets.Core.ViewModel.Common.Contextes.Tabs
{
	/// <summary>
	/// Tab that stands for one value only; it takes that value and no other.
	/// </summary>
	public abstract class ConstantTabContext<T> : RefreshableContext, ITabContext<T> where T : IConvertible
	{
		/// <summary>
		/// Never raised: the user cannot change the value of a constant tab.
		/// </summary>
		public event Action<T> DataChangedByUser;

		public abstract T Data { get; }

		public virtual bool TrySetData(T cat)
		{
			return EqualityComparer<T>.Default.Equals(cat, Data);
		}
	}
}
