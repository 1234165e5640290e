/*
 * Holds the WorkerUntil time recorded for an undo.
 */
using System;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket
{
    public class WorkerUndoState
    {
        public WorkerUndoState(DateTime until)
        {
            WorkerUntil = until;
        }

        public DateTime WorkerUntil { get; set; }
    }
}
