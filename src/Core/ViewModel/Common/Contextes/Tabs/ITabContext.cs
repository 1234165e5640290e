/*
 * Adds a read-only Data value and a DataChangedByUser event to the settable tab contract. T must
 * be invariant here, unlike ITabBaseContext's in T, because Data returns T.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.ViewModel.Common.Contextes.Tabs
{
    public interface ITabContext<T> : IContext, ITabBaseContext<T>
        where T : IConvertible //enum etc
    {
        event Action<T> DataChangedByUser;
        T Data { get; }
    }
}
