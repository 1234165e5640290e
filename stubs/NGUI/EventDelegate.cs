// Stand-in for NGUI's EventDelegate: a callback kept in a widget's event list and run when the
// event happens.
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    private readonly Callback _callback;

    public EventDelegate(Callback call)
    {
        _callback = call;
    }

    public void Execute()
    {
        _callback?.Invoke();
    }

    /// <summary>Runs each delegate of the list in order; delegates added meanwhile wait for the next time.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (var d in list.ToArray())
        {
            d?.Execute();
        }
    }
}
