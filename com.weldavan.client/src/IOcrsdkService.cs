/*
 * Declares an asynchronous ID card scan that returns an IdCardScanResult.
 */
using System.Threading.Tasks;

namespace com.weldavan.client
{
    public interface IOcrsdkService
    {
        Task<IdCardScanResult> scanIdCard(bool scanOrPhone, bool showModeSwitch);
    }
}
