using quaveTix.Manager;
using System.Threading.Tasks;

namespace quaveTix.Interfaces
{
    /// <summary>
    /// Interface IScanQRCode.
    /// </summary>
    public interface IScanQRCode
    {
        /// <summary>
        /// Scans the QR code.
        /// </summary>
        /// <returns>The result.</returns>
        Task<QRCodeScanResult> ScanAsync();
    }
}
