/*
 * Supplies the development warning text from HttpsHandler.GetExpiringCertificates and caches it. A
 * null result is fetched again on the next call.
 */
using Assets.Core.Model.Network.HttpServer;

namespace Assets.Core.Views.Base.Common.Misc
{
	public class ServerSertificateCheckerControl : DevelopmentWarningMessageControl
	{
		private string _cached;

		protected override string GetWarningString()
		{
			return _cached ?? (_cached = HttpsHandler.GetExpiringCertificates());
		}
	}
}
