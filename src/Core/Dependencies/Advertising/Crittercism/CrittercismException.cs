/*
 * Exception carrying an explicit Name for crash reports. Each constructor falls back to the
 * runtime type's short name when name is null, so Name is never null.
 */
using System;

namespace Assets.Core.Dependencies.Advertising.Crittercism {
  public class CrittercismException : Exception {
    public readonly string Name;

    public CrittercismException(string name) {
      Name = name ?? GetType().Name;
    }

    public CrittercismException(string name, string message) : base(message) {
      Name = name ?? GetType().Name;
    }

    public CrittercismException(string name, string message, Exception innerException)
      : base(message, innerException) {
      Name = name ?? GetType().Name;
    }
  }
}
