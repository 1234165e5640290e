/*
 * Generic row of tree elements that keeps its child contexts in Elements, enumerates them, and
 * fills them all at once from a source array by handing the array to the ContextList in Set. Each
 * child must itself be settable from one source item and have a parameterless constructor.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Military.Forms.ScientificCenter
{
    public class TreeRowSettableContext<TSource, TContext> : SimpleContext, IEnumerable<TContext>,
        ISettableContext<TSource[]> where TContext : class, IContext, ISettableContext<TSource>, new()
    {
        #region Fields
        public readonly ContextList<TContext> Elements = new ContextList<TContext>();
        #endregion

        #region Implementation of IEnumerable

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region Public members
        public ISettableContext<TSource> this[int index]
        {
            get
            {
                // An index at or past Count returns null instead of throwing. Negative indexes are
                // not checked here and still reach the list indexer.
                return Elements.Count > index ? Elements[index] as ISettableContext<TSource> : null;
            }
        }

        public IEnumerator<TContext> GetEnumerator()
        {
            return Elements.GetEnumerator();
        }

        public void Set(TSource[] args)
        {
            Elements.Set(args);
        }
        #endregion
	}
}
