using System;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.ViewModel.Common.Contextes.Tabs
{
	/// <summary>
	/// Tab with inner tabs, one for each group of values. TabIndex, bound by the inner tab buttons,
	/// is the shown group and VisibleGroup the place of Data in it.
	/// </summary>
	public class MultiTabContext<T> : RefreshableContext, ITabContext<T> where T : IConvertible
	{
		public class GroupLink
		{
			public readonly T[] Datas;

			public GroupLink(params T[] datas)
			{
				Datas = datas;
			}
		}

		public readonly IntProperty TabIndex = new IntProperty();
		public readonly IntProperty VisibleGroup = new IntProperty();

		protected readonly GroupLink[] Links;

		private bool _settingData;

		/// <summary>
		/// Raised when the inner tab buttons show another group; Data is then the group's first
		/// value.
		/// </summary>
		public event Action<T> DataChangedByUser;

		protected MultiTabContext(params GroupLink[] links)
		{
			Links = links;
			TabIndex.OnChange += OnTabIndexChange;
		}

		public T Data { get; protected set; }

		/// <summary>
		/// Shows the first group holding the value.
		/// </summary>
		public virtual bool TrySetData(T cat)
		{
			for (var i = 0; i < Links.Length; i++)
			{
				var place = Array.IndexOf(Links[i].Datas, cat);
				if (place < 0)
					continue;

				_settingData = true;
				TabIndex.Set(i);
				_settingData = false;
				Data = cat;
				VisibleGroup.Set(place);
				return true;
			}
			return false;
		}

		private void OnTabIndexChange()
		{
			var index = TabIndex.Value;
			if (_settingData || index < 0 || index >= Links.Length || Links[index].Datas.Length == 0)
				return;

			Data = Links[index].Datas[0];
			VisibleGroup.Set(0);
			if (DataChangedByUser != null)
				DataChangedByUser(Data);
		}
	}
}
