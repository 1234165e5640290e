/*
 * Parameterless delegate returning IEnumerable, so its body can be written as an iterator using
 * yield.
 */
using System.Collections;

namespace Assets.Core.Dependencies.CoroutineThreading.Delegates
{
    public delegate IEnumerable CoroutineAction();
}
