using System.Security.Cryptography.X509Certificates;

namespace quaveTix.Interfaces
{
    /// <summary>
    /// Validate Server Certificates
    /// </summary>
    public interface ISecurityHelper
    {
        /// <summary>
        /// Checks the certificate validation.
        /// Only available on Android (for now and only android 4.0 – 4.3)
        /// </summary>
        /// <returns><c>true</c>, if certificate validation was valid, <c>false</c> otherwise.</returns>
        bool CheckCertificateValidation(X509Certificate cert, string hostname);
    }
}
