/*
 * Groups up to three child contexts as one row. First, Second and Third wrap the first three
 * arguments and stay null when fewer are given, while Elements holds every argument and backs
 * enumeration.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms
{
	public class TreeRowContext<T> : SimpleContext, IEnumerable<T> where T : Assets.Core.ViewModel.Common.Contextes.Core.Context, new()
	{
		public readonly VariableContext<T> First;
		public readonly VariableContext<T> Second;
		public readonly VariableContext<T> Third;
		public readonly Collection<T> Elements = new Collection<T>();
		
		public TreeRowContext(params T[] args)
		{
			Elements.Set(args);
			if(args.Length > 0)
			{
				First = new VariableContext<T>(args[0]);
			}
			
			if(args.Length > 1)
			{
				Second = new VariableContext<T>(args[1]);
			}
			
			if(args.Length > 2)
			{
				Third = new VariableContext<T>(args[2]);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Enumeration also yields arguments beyond the third, which have no named slot.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			return Elements.GetEnumerator();
		}
	}
}
