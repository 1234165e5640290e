/*
 * ExternalStorageEnabled is true only when the sign-in parameters contain the exact entry
 * "external_messages"; a longer entry with that prefix does not count.
 */
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.Settings
{
  public class MessagesSettings
  {
    public readonly bool ExternalStorageEnabled;

    public MessagesSettings(SignInResultDto dto)
    {
      ExternalStorageEnabled = dto.SignInParameters.Contains("external_messages");
    }
  }
}
