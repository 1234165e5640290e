/*
 * Collects every subscription made through it into one chained unsubscribe delegate, so a single
 * Unsubscribe or Dispose call detaches all the handlers it registered, whether on direct events,
 * tag-based static events or user events. Each Subscribe overload first attaches the handler and
 * then appends the matching detach step to the chain.
 */
using System;
using Assets.Core.Model.Gameplay;

namespace Assets.Core.Model.Common.Events
{
  public sealed class EventSubscriber : IDisposable
  {
    #region Fields

    private static readonly Action Empty = () => { };

    /// <summary>
    /// Starts as the shared no-op delegate so Unsubscribe can invoke it without a null check; each
    /// += builds a multicast delegate whose detach steps run in subscription order.
    /// </summary>
    private Action _unsubscriber = Empty;

    #endregion

    #region Public Methods

    public void Dispose()
    {
      Unsubscribe();
    }

    public void Unsubscribe()
    {
      // The chain is swapped for the empty delegate before it runs, so a second call, or one made
      // from inside a detach step, finds nothing left to undo.
      var unsubscriber = _unsubscriber;

      _unsubscriber = Empty;
      unsubscriber();
    }

    public void Subscribe(EventNoExcept e, Action action)
    {
      e.Subscribe(action);
      _unsubscriber += () => e.Unsubscribe(action);
    }

    public void Subscribe<TArg0>(EventNoExcept<TArg0> e, Action<TArg0> action)
    {
      e.Subscribe(action);
      _unsubscriber += () => e.Unsubscribe(action);
    }

    public void Subscribe<TArg0, TArg1>(EventNoExcept<TArg0, TArg1> e, Action<TArg0, TArg1> action)
    {
      e.Subscribe(action);
      _unsubscriber += () => e.Unsubscribe(action);
    }

    public void Subscribe<TArg>(string tag, Action<TArg> action)
    {
      StaticEvent.SubscribeAsyncOnMainThread(tag, action);
      _unsubscriber += () => StaticEvent.Unsubscribe(action);
    }

    public void SubscribeSync<TArg>(string tag, Action<TArg> action)
    {
      StaticEvent.SubscribeSync(tag, action);
      _unsubscriber += () => StaticEvent.Unsubscribe(action);
    }

    public void Subscribe(UserEvent e, Action<UserReadGuard> action)
    {
      var ee = e.Subscribe(action);
      // The event returned by Subscribe is captured here, so the detach step targets that inner
      // event rather than the UserEvent wrapper.
      _unsubscriber += () => ee.Unsubscribe(action);
    }

    public void Subscribe<TArg>(UserEvent<TArg> e, Action<UserReadGuard, TArg> action)
    {
      var ee = e.Subscribe(action);
      _unsubscriber += () => ee.Unsubscribe(action);
    }

    #endregion
  }
}
