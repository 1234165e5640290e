/*
 * Bridges exception reports, breadcrumbs and usernames to a Java crash-reporting class through
 * Unity's JNI wrappers. Init must run first. It initializes the Java class with the current
 * activity and app id, then hooks the AppDomain unhandled-exception event and Unity's log
 * callback. Until _isInitialized is set, every public call and handler returns without doing
 * anything. Managed exceptions, and exception or assert log messages, are reduced to a name,
 * message and stack text. That text goes to the Java side's _logHandledException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Exception = System.Exception;

namespace Assets.Core.Dependencies.Advertising.Crittercism {
  public static class CrittercismAndroid {
    private const string CrittercismClass = "com.crittercism.app.Crittercism";

    private static bool _isInitialized;
    private static AndroidJavaClass _crittercismsPlugin;

    public static void Init(string appId) {
      // A repeated Init is ignored, so the event handlers are never subscribed twice.
      if (_isInitialized) {
        Console.Write("CrittercismAndroid is already initialized.");
        return;
      }
      Debug.Log("Initializing Crittercism with app id " + appId);
      using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
      using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
        _crittercismsPlugin = new AndroidJavaClass(CrittercismClass);
        if (_crittercismsPlugin == null) {
          Console.Write("CrittercismAndroid failed to initialize.  Unable to find class com.crittercism.app.Crittercism");
          return;
        }
        _crittercismsPlugin.CallStatic("initialize", currentActivity, appId);
      }
      // Subscription comes after the Java initialize call, so if that call throws, no handler is
      // attached and the flag stays false.
      AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
      Application.logMessageReceived += OnLogMessageReceived;
      _isInitialized = true;
    }

    public static void LeaveBreadcrumb(string breadcrumb) {
      if (!_isInitialized) {
        return;
      }
      _crittercismsPlugin.CallStatic("leaveBreadcrumb", breadcrumb);
    }

    public static void SetUsername(string username) {
      if (!_isInitialized) {
        return;
      }
      _crittercismsPlugin.CallStatic("setUsername", username);
    }

    /// <summary>
    /// isUnhandler only affects the reported name, which gets a "(U)" prefix via CreateName. A null
    /// exception is dropped.
    /// </summary>
    public static void LogException(Exception e, bool isUnhandler = false) {
      if (!_isInitialized || e == null) {
        return;
      }
      var name = CreateName(e, isUnhandler);
      var message = e.Message;
      var stack = CreateStackTrace(e);
      _crittercismsPlugin.CallStatic("_logHandledException", name, message, stack);
    }

    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args) {
      if (!_isInitialized || args == null || args.ExceptionObject == null) {
        return;
      }
      // ExceptionObject is typed object, so anything that is not an Exception is ignored.
      if (!(args.ExceptionObject is Exception)) {
        return;
      }
      LogException((Exception)args.ExceptionObject, true);
    }

    private static void OnLogMessageReceived(string name, string stack, LogType type) {
      if (!_isInitialized) {
        return;
      }
      // Only Exception and Assert log types are forwarded; errors, warnings and plain logs fall
      // through the switch.
      switch (type) {
      case LogType.Exception:
      case LogType.Assert:
        try {
          int colonIndex = name.IndexOf(':');
          string nm = name;
          string reason = name;
          if (colonIndex != -1) {
            nm = name.Substring(0, colonIndex);
            // Splits at the first colon: "NullReferenceException: boom" gives nm
            // "NullReferenceException" and reason " boom", keeping the leading space. Math.Min
            // keeps the start index in range when the colon is last: "Err:" yields reason ":".
            reason = name.Substring(Math.Min(colonIndex + 1, name.Length - 1));
          }
          StringBuilder localStack = new StringBuilder(string.Empty);
          if (!string.IsNullOrEmpty(stack)) {
            var st = stack.Split(new[] { '\n' });
            foreach (string stackLine in st) {
              if (string.IsNullOrEmpty(stackLine)) {
                continue;
              }
              var splitPosition = stackLine.Split(' ');
              if (splitPosition.Length == 0) {
                continue;
              }
              string posUnit = splitPosition[0];
              int posIndex = posUnit.LastIndexOf('.');
              // If a stack line's first space-separated token has no dot or ends with one, the
              // line gets a "bad.name " prefix. For example, "Foo (x)" becomes "bad.name Foo (x)",
              // so every forwarded line starts with a dotted token.
              if ((posIndex == -1) || (posIndex == posUnit.Length - 1)) {
                localStack.AppendLine("bad.name " + stackLine);
              }
              else {
                localStack.AppendLine(stackLine);
              }
            }
          }
          // "(DL)" marks reports that came from the log callback, as "(U)" marks unhandled ones.
          _crittercismsPlugin.CallStatic("_logHandledException", "(DL)" + nm, reason, localStack.ToString());
        }
        catch (Exception e) {
          Console.Write("Unable to log a crash exception to Crittercism to to an unexpected error: " + e);
        }
        break;
      }
    }

    /// <summary>
    /// Uses a CrittercismException's Name when it is non-empty, else the runtime type's short name.
    /// </summary>
    private static string CreateName(Exception e, bool isUnhandled = false) {
      var ce = e as CrittercismException;
      string name = ce != null && !string.IsNullOrEmpty(ce.Name) ? ce.Name : e.GetType().Name;
      return isUnhandled ? "(U)" + name : name;
    }

    /// <summary>
    /// Each inner exception's header and stack are prepended, so the innermost exception ends up
    /// first and the outer one last. The list of seen exceptions stops the walk if the inner chain
    /// loops back. When the outer StackTrace is null, the result is empty and inner exceptions are
    /// left out.
    /// </summary>
    private static string CreateStackTrace(Exception e) {
      var stack = e.StackTrace;
      var innerExceptions = new List<Exception> { e };
      if (stack != null) {
        stack = string.Format("{0} : {1}\r\n{2}", e.GetType().FullName, e.Message, stack);
        for (Exception ex = e.InnerException; ex != null; ex = ex.InnerException) {
          if (innerExceptions.IndexOf(ex) >= 0) {
            break;
          }
          innerExceptions.Add(ex);
          stack = string.Format("{0} : {1}\r\n{2}\r\n{3}", ex.GetType().FullName, ex.Message, ex.StackTrace, stack);
        }
      }
      else {
        stack = string.Empty;
      }
      return stack;
    }
  }
}
