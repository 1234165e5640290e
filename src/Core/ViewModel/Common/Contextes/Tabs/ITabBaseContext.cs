/*
 * Lets a tab context try to accept a value of an IConvertible type such as an enum, and report the
 * outcome as a bool. T is contravariant (in), so a context for a base type can stand in for a more
 * derived one.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.ViewModel.Common.Contextes.Tabs
{
    public interface ITabBaseContext<in T> : IContext 
        where T : IConvertible //enum etc
    {
        bool TrySetData(T cat);
    }
}
