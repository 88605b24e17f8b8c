using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Windows.Services.Store;

namespace TelvoZo
{
    /// <summary>
    /// Microsoft Store requests.
    /// </summary>
    public static class IAPWrapper
    {
        /// <summary>
        /// Opens the Store's rate-and-review dialog for this app, owned by the main window.
        /// </summary>
        public static async Task<StoreRateAndReviewResult> RequestRateAndReviewAppAsync()
        {
            StoreContext context = StoreContext.GetDefault();
            WinRT.Interop.InitializeWithWindow.Initialize(context, new WindowInteropHelper(Application.Current.MainWindow).Handle);
            return await context.RequestRateAndReviewAppAsync();
        }
    }
}
