/*
 * Holds one text value serialized under the JSON name "c". ToString turns null into an empty
 * string, while the implicit string conversion yields null for both a null object and a null
 * Value.
 */
using Json;

namespace Assets.Core.Model.Common.Localization
{
  public class LocalizedText
  {
    #region Public Methods

    public override string ToString()
    {
      return this.Value ?? string.Empty;
    }

    #endregion

    #region Fields

    [JsonAttribute("c")]
    public string Value;

    #endregion

    #region Implicit/Explicit Operators

    public static implicit operator string(LocalizedText text)
    {
      return text != null ? text.Value : null;
    }

    public static explicit operator LocalizedText(string text)
    {
      return new LocalizedText {Value = text};
    }

    #endregion
  }
}
