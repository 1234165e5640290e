/*
 * Email and password pair for the global account; the empty constructor leaves both null.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Login
{
	public class GlobalAuthCredentials
	{
		[JsonAttribute("e")]
		public string Email;
		[JsonAttribute("p")]
		public string Password;

		public GlobalAuthCredentials()
		{
		}

		public GlobalAuthCredentials(string email, string password)
		{
			Email = email;
			Password = password;
		}
	}
}
