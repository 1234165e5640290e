/*
 * Supplies two ILocalizationPolicy ways to handle a missing localization key. One substitutes an
 * empty string; the other throws LocalizationKeyNotFound carrying the key. The exception derives
 * from InvalidOperationException, so handlers for that type also catch it.
 */
using System;

namespace Assets.Core.Model.Common.Localization
{
  public class LocalizationPolicyEmptyString : ILocalizationPolicy
  {
    #region Constructors and Destructors

    public LocalizationPolicyEmptyString()
    {
    }

    #endregion

    #region Public Methods

    public string OnKeyNotFoundHandler(string key)
    {
      return string.Empty;
    }

    #endregion
  }

  internal class LocalizationPolicyThrowException : ILocalizationPolicy
  {
    #region Constructors and Destructors

    public LocalizationPolicyThrowException()
    {
    }

    #endregion

    #region Public Methods

    public string OnKeyNotFoundHandler(string key)
    {
      throw new LocalizationKeyNotFound (key);
    }

    #endregion
  }

  public class LocalizationKeyNotFound : InvalidOperationException
  {
    #region Constructors and Destructors

    public LocalizationKeyNotFound(string key)
      : base(string.Format("Localization key \"{0}\" not found.", key))
    {
      // Keeps the raw key so catchers can read it without parsing the message.
      Key = key;
    }

    #endregion

    #region Public Properties

    public string Key { get; private set; }

    #endregion
  }
}
