/*
 * Login parameters with private setters, built only through static factories. Each holds an
 * AuthOption plus optional ExplicitLoginData for a global, Facebook, Viber, cluster-only or
 * new-guest login. Every overload without an option passes AuthOption.Default. ChangeOption is the
 * only way to change an instance after it is built.
 */
using Assets.Core.Dependencies.Logging;
using System.Reflection;

namespace Assets.Core.Model.Gameplay.Login
{
	public class LoginParams
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public AuthOption Option
		{
			get; private set;
		}

		public ExplicitLoginData ExplicitLogin
		{
			get; private set;
		}

		#region Constructors
		/// <summary>
		/// Private, so instances come only from the factories below.
		/// </summary>
		private LoginParams() { }

		public static LoginParams Default() { return With(AuthOption.Default); }

		/// <summary>
		/// Sets only the option; ExplicitLogin stays null, which Default also relies on.
		/// </summary>
		public static LoginParams With(AuthOption option)
		{
			return new LoginParams { Option = option };
		}

		public static LoginParams Global(string email, string password, int? clusterId = null)
		{
			return Global(AuthOption.Default, email, password, clusterId);
		}

		public static LoginParams Global(AuthOption option, string email, string password, int? clusterId = null)
		{
			return new LoginParams()
			{
				Option = option,
				ExplicitLogin = new ExplicitLoginData()
				{
					ClusterId = clusterId,
					GlobalCredentials = new GlobalAuthCredentials(email, password)
				}
			};
		}

		public static LoginParams Facebook(int? clusterId = null)
		{
			return Facebook(AuthOption.Default, clusterId);
		}

		public static LoginParams Facebook(AuthOption option, int? clusterId = null)
		{
			// Facebook credentials are created from the social module at the moment this factory
			// runs.
			return new LoginParams()
			{
				Option = option,
				ExplicitLogin = new ExplicitLoginData()
				{
					ClusterId = clusterId,
					FacebookCredentials = AppModel.Social.Facebook.CreateCredentials()
				}
			};
		}

		public static LoginParams Viber(int? clusterId = null)
		{
			return Viber(AuthOption.Default, clusterId);
		}

		public static LoginParams Viber(AuthOption option, int? clusterId = null)
		{
			// Viber credentials are likewise taken from the social module when this factory runs.
			return new LoginParams()
			{
				Option = option,
				ExplicitLogin = new ExplicitLoginData()
				{
					ClusterId = clusterId,
					ViberCredentials = AppModel.Social.Viber.CreateCredentials()
				}
			};
		}

		public static LoginParams Cluster(int clusterId)
		{
			return Cluster(AuthOption.Default, clusterId);
		}

		public static LoginParams Cluster(AuthOption option, int clusterId)
		{
			return new LoginParams()
			{
				Option = option,
				ExplicitLogin = new ExplicitLoginData()
				{
					ClusterId = clusterId
				}
			};
		}

		public static LoginParams NewGame(int clusterId)
		{
			return NewGame(AuthOption.Default, clusterId);
		}

		public static LoginParams NewGame(AuthOption option, int clusterId)
		{
			// Same as Cluster, but with NewGuest set to true.
			return new LoginParams()
			{
				Option = option,
				ExplicitLogin = new ExplicitLoginData()
				{
					NewGuest = true,
					ClusterId = clusterId
				}
			};
		}

		#endregion

		public LoginParams ChangeOption(AuthOption option)
		{
			// Edits this instance in place and returns it, so every holder sees the change; a
			// warning is logged only when the value actually differs.
			if (option != Option)
			{
				Log.WarnFormat("Auth: option changed from {0} to {1}", Option, option);
				Option = option;
			}

			return this;
		}
	}
}
