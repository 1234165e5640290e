/*
 * Routes tag-based subscriptions by argument type. Each TArg gets its own pair of events: one
 * whose handlers are reached through Enqueue, and one whose handlers are called by Dispatch inside
 * DispatchEnqueue. Unsubscribe removes the handler from both, so callers need not remember which
 * mode they used.
 */
using System;

namespace Assets.Core.Model.Common.Events
{
  public static class StaticEvent
  {
    public static void SubscribeAsyncOnMainThread<TArg>(string tag, Action<TArg> action)
    {
      Events<TArg>.Subscribe(tag, action, true);
    }

    public static void SubscribeSync<TArg>(string tag, Action<TArg> action)
    {
      Events<TArg>.Subscribe(tag, action, false);
    }

    public static void Unsubscribe<TArg>(Action<TArg> action)
    {
      Events<TArg>.Unsubscribe(action);
    }

    public static void DispatchEnqueue<TArg>(TArg arg)
    {
      Events<TArg>.DispatchEnqueue(arg);
    }

    /// <summary>
    /// Each closed type Events&lt;TArg&gt; has its own static fields, so one pair of events exists
    /// per argument type. The tag is only passed along with the handler and does not select an
    /// event.
    /// </summary>
    private static class Events<TArg>
    {
      #region Fields

      private static readonly EventNoExcept<TArg> MainThreadEvent = new EventNoExcept<TArg>(typeof(TArg).Name + " (main)");
      private static readonly EventNoExcept<TArg> SyncEvent       = new EventNoExcept<TArg>(typeof(TArg).Name + " (sync)");

      #endregion

      #region Public Methods

      public static void Subscribe(string tag, Action<TArg> action, bool enqueueToMainThread)
      {
        if (enqueueToMainThread)
          MainThreadEvent.Subscribe(action, tag);
        else
          SyncEvent.Subscribe(action, tag);
      }

      public static void Unsubscribe(Action<TArg> action)
      {
        MainThreadEvent.Unsubscribe(action);
        SyncEvent.Unsubscribe(action);
      }

      public static void DispatchEnqueue(TArg arg)
      {
        MainThreadEvent.Enqueue(arg);
        SyncEvent.Dispatch(arg);
      }

      #endregion
    }
  }
}
