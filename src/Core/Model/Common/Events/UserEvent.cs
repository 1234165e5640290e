/*
 * Wraps events whose handlers receive a UserReadGuard and defers their dispatch. Enqueue on a
 * UserEvent puts the inner event, with its argument, into the main thread's UserEventQueue. Later,
 * TryDispatch opens a user read guard and dispatches each queued item with it. The queue is a set,
 * so enqueuing the same event with an equal argument again before a dispatch produces a single
 * call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay;

namespace Assets.Core.Model.Common.Events
{
  public class UserEvent
  {
    #region Constructors and Destructors

    public UserEvent(string tag)
    {
      _event = new EventNoExcept<UserReadGuard>(tag);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns the inner event so a caller such as EventSubscriber can later unsubscribe from it
    /// directly.
    /// </summary>
    public EventNoExcept<UserReadGuard> Subscribe(Action<UserReadGuard> handler, string tag = null)
    {
      _event.Subscribe(handler, tag);
      return _event;
    }

    public void Unsubscribe(Action<UserReadGuard> handler)
    {
      _event.Unsubscribe(handler);
    }

    public void Enqueue()
    {
      var eventQueue = AppModel.MainThread.UserEventQueue;
      // When the main thread has no queue, the event is dropped, not held for later.
      if (eventQueue != null)
        eventQueue.Enqueue(_event);
    }

    #endregion

    #region Fields

    private EventNoExcept<UserReadGuard> _event;

    #endregion
  }

  public class UserEvent<TArg>
  {
    #region Constructors and Destructors

    public UserEvent(string tag)
    {
      _event = new EventNoExcept<UserReadGuard, TArg>(tag);
    }

    #endregion

    #region Public Methods

    public EventNoExcept<UserReadGuard, TArg> Subscribe(Action<UserReadGuard, TArg> handler, string tag = null)
    {
      _event.Subscribe(handler, tag);
      return _event;
    }

    public void Unsubscribe(Action<UserReadGuard, TArg> handler)
    {
      _event.Unsubscribe(handler);
    }

    public void Enqueue(TArg arg)
    {
      var eventQueue = AppModel.MainThread.UserEventQueue;
      if (eventQueue != null)
        eventQueue.Enqueue(_event, arg);
    }

    #endregion

    #region Fields

    private EventNoExcept<UserReadGuard, TArg> _event;

    #endregion
  }

  public class UserEventQueue
  {
    #region Constructors and Destructors

    public UserEventQueue()
    {
    }

    #endregion

    #region Static Fields

    private static readonly ILog Log = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);

    #endregion

    #region Fields

    private readonly object _lock = new object ();

    /// <summary>
    /// Items compare by event reference and argument, so repeats collapse into one. Every access
    /// goes through _lock.
    /// </summary>
    private readonly HashSet<IItem> _items = new HashSet<IItem> ();

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns false only when the model is active but no user can be read, which leaves queued
    /// items in place for a later call. Every other path returns true, including an empty queue and
    /// a logged exception. While the model is inactive, pending items are discarded.
    /// </summary>
    public bool TryDispatch()
    {
      try
      {
        if (!AppModel.IsActive)
        {
          lock (_lock)
          {
            if (_items != null && _items.Count > 0)
              _items.Clear ();
          }

          return true;
        }

        using (var user = AppModel.TryReadUser ())
        {
          if (user == null)
            return false;

          HashSet<IItem> items;
          lock (_lock)
          {
            if (_items == null || _items.Count == 0)
              return true;

            // Copies and clears under the lock, then dispatches outside it. Handlers that enqueue
            // new events therefore add them for the next TryDispatch instead of changing the set
            // being iterated.
            items = new HashSet<IItem> (_items);
            _items.Clear ();
          }

          // HashSet order is unspecified, so handlers must not depend on dispatch order. If a
          // Dispatch throws, the remaining copied items of this batch are not dispatched and are
          // not re-queued.
          foreach (var item in items)
            item.Dispatch (user);
        }
      }
      catch (Exception ex)
      {
        Log.Error ("TryDispatch", ex);
      }

      return true;
    }

    public void Reset()
    {
      lock (_lock)
      {
        _items.Clear();
      }
    }

    public void Enqueue(EventNoExcept<UserReadGuard> e)
    {
      if (e == null)
        throw new ArgumentNullException ("e");

      lock (_lock)
      {
        _items.Add (new UserEventItem (e));
      }
    }

    public void Enqueue<TArg1>(EventNoExcept<UserReadGuard, TArg1> e, TArg1 arg1)
    {
      if (e == null)
        throw new ArgumentNullException ("e");

      lock (_lock)
      {
        _items.Add (new UserEventItem<TArg1> (e, arg1));
      }
    }

    #endregion

    #region Nested Types

    private interface IItem
    {
      #region Public Methods

      void Dispatch(UserReadGuard user);

      #endregion
    }

    /// <summary>
    /// Compares by event reference only, so enqueuing the same argumentless event twice before a
    /// dispatch keeps one item.
    /// </summary>
    private sealed class UserEventItem : IItem
    {
      #region Constructors and Destructors

      public UserEventItem(EventNoExcept<UserReadGuard> e)
      {
        _event = e;
      }

      #endregion

      #region Public Methods

      public override bool Equals(object other)
      {
        if (ReferenceEquals (this, other))
          return true;

        var item = other as UserEventItem;
        if (item == null)
          return false;

        return ReferenceEquals (_event, item._event);
      }

      public override int GetHashCode()
      {
        return _event == null ? 0 : _event.GetHashCode ();
      }

      public void Dispatch(UserReadGuard user)
      {
        _event.Dispatch (user);
      }

      public override string ToString()
      {
        return (_event.Tag ?? "?") + "(user)";
      }

      #endregion

      #region Fields

      private readonly EventNoExcept<UserReadGuard> _event;

      #endregion
    }

    private sealed class UserEventItem<TArg1> : IItem
    {
      #region Constructors and Destructors

      public UserEventItem(EventNoExcept<UserReadGuard, TArg1> e, TArg1 arg1)
      {
        _event = e;
        _arg1 = arg1;
      }

      #endregion

      #region Public Methods

      public override bool Equals(object other)
      {
        if (ReferenceEquals (this, other))
          return true;

        var item = other as UserEventItem<TArg1>;
        if (item == null)
          return false;

        // Example: enqueuing event X with 5 twice leaves one item, but enqueuing X with 5 and then
        // X with 6 leaves two items.
        return ReferenceEquals (_event, item._event) && EqualityComparer<TArg1>.Default.Equals (_arg1, item._arg1);
      }

      public override int GetHashCode()
      {
        unchecked
        {
          // Hashes both parts in step with Equals. unchecked lets the multiplication wrap instead
          // of throwing on overflow.
          return (EqualityComparer<TArg1>.Default.GetHashCode (_arg1) * 397) ^ (_event == null ? 0 : _event.GetHashCode ());
        }
      }

      public void Dispatch(UserReadGuard user)
      {
        _event.Dispatch (user, _arg1);
      }

      public override string ToString()
      {
        return (_event.Tag ?? "?") + "(user, " + _arg1.GetType ().Name + ")";
      }

      #endregion

      #region Fields

      private readonly EventNoExcept<UserReadGuard, TArg1> _event;

      private readonly TArg1 _arg1;

      #endregion
    }

    #endregion
  }
}
