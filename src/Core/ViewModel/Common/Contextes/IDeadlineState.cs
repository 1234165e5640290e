/*
 * Holds a settable nullable Deadline; null means no deadline value is set.
 */
using System;

namespace Assets.Core.ViewModel.Common.Contextes
{
    public interface IDeadlineState
    {
        DateTime? Deadline { get; set; }
    }
}
