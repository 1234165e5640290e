using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Assets.Core.Model.Network.HttpServer
{
    /// <summary>
    /// Checks the servers' certificates for every HTTPS call and notes those that expire within
    /// ExpiringDays, so development builds can warn about them.
    /// </summary>
    public static class HttpsHandler
    {
        private const int ExpiringDays = 30;

        private static readonly Dictionary<string, DateTime> Expiring = new Dictionary<string, DateTime>();

        public static void Init()
        {
            ServicePointManager.ServerCertificateValidationCallback = ValidateCertificate;
        }

        /// <summary>
        /// One line per expiring certificate, or null when there is none.
        /// </summary>
        public static string GetExpiringCertificates()
        {
            lock (Expiring)
            {
                if (Expiring.Count == 0)
                    return null;
                return string.Join("\n", Expiring.Select(p => string.Format("{0}: expires {1:yyyy-MM-dd}", p.Key, p.Value)).ToArray());
            }
        }

        /// <summary>
        /// Only a certificate without policy errors is accepted.
        /// </summary>
        private static bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (certificate != null)
            {
                var expiration = (certificate as X509Certificate2 ?? new X509Certificate2(certificate)).NotAfter.ToUniversalTime();
                if (expiration < DateTime.UtcNow.AddDays(ExpiringDays))
                {
                    lock (Expiring)
                        Expiring[certificate.Subject] = expiration;
                }
            }
            return errors == SslPolicyErrors.None;
        }
    }
}
