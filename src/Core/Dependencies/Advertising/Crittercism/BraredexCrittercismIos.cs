/*
 * Static entry points for init, handled exceptions, username, breadcrumbs and two private
 * handlers; every method body is empty, so each call returns immediately with no effect.
 */
using System;

namespace Assets.Core.Dependencies.Advertising.Crittercism {
  public static class BraredexCrittercismIos {
    public static void Init() {
    }

    public static void LogHandledException(Exception ex) {
    }

    public static void SetUsername(string username) {
    }

    public static void LeaveBreadcrumb(string l) {
    }

    private static void _OnUnresolvedExceptionHandler(Object sender, UnhandledExceptionEventArgs args) {
    }

    private static void _OnDebugLogCallbackHandler(string name, String stack, UnityEngine.LogType type) {
    }
  }
}
