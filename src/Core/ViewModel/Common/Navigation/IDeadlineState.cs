/*
 * Holds a settable deadline of type DateTime?, so the value may be null.
 */
using System;

namespace Assets.Core.ViewModel.Common.Navigation
{
    public interface IDeadlineState
    {
        DateTime? Deadline { get; set; }
    }
}
