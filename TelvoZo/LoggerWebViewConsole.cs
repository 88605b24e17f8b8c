using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;

namespace TelvoZo

{
    /// <summary>
    /// Forwards messages to the JS Logger function in the web view.
    /// </summary>
    public class LoggerWebViewConsole : BaseViewModel
    {
        public static WebView2 webView;

        /// <summary>
        /// Функция для отправки логов в файл Logger.js
        /// </summary>
        /// <param name="message"> Сообщение которое будет выводиться в консоль</param>
        /// <param name="json"> Данные которые будут передаваться вместе с логом</param>
        /// <returns></returns>
        public async Task ConsoleLogWebView(string message, string json)
        {
            // Retries every 200 ms until both webView and a NavigationViewWindow exist. The
            // message is encoded as a JSON string literal. json is inserted as-is, so it must be a
            // valid JS expression. The returned task ends once the script call has.
            await await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                var window = Application.Current.Windows.Cast<Window>().Where(window =>
                {
                    return window is NavigationViewWindow;
                }).FirstOrDefault();

                if (webView == null || window == null)
                {
                    await Task.Delay(200);

                    await this.ConsoleLogWebView(message, json);
                }
                else
                {
                    await webView.Dispatcher.Invoke(() =>
                    {
                        return webView.ExecuteScriptAsync("Logger(" + JsonConvert.SerializeObject(message) + " , " + json + ")");
                    });
                }
            });
        }
    }
}
