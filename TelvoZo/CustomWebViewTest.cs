/*
 * A WPF WebView2 control that, once loaded, switches off dev tools, browser accelerator keys,
 * default context menus, the status bar and zoom, and exposes the most recently constructed
 * instance through a static accessor. The constructor wires the Loaded, web-message and
 * initialization handlers. Settings are applied in the Loaded handler, which reads CoreWebView2
 * directly.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

namespace TelvoZo
{
    public class CustomWebViewTest : WebView2
    {
        /// <summary>
        /// Assigned by every constructor call, so it holds the last control created; Instance reads
        /// it.
        /// </summary>
        private static CustomWebViewTest instance;

        public CustomWebViewTest()
        {
            this.Loaded += CustomWebViewTest_Loaded;
            this.WebMessageReceived += VideoWebView_WebMessageReceived;
            // CoreWebView2 exists only once its asynchronous initialization has completed.
            this.CoreWebView2InitializationCompleted += (sender, e) =>
            {
                // When initialization fails, no new-window handler is attached.
                if (e.IsSuccess) this.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            };
            instance = this;
        }

        private void CustomWebViewTest_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            InitSettings();
        }

        private void VideoWebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            _ = e.TryGetWebMessageAsString();
        }

        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {

        }

        /// <summary>
        /// Needs CoreWebView2 to be initialized by the time Loaded fires; if it is still null, the
        /// first assignment throws NullReferenceException.
        /// </summary>
        private void InitSettings()
        {
            this.CoreWebView2.Settings.AreDevToolsEnabled = false;
            this.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            this.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            this.CoreWebView2.Settings.IsStatusBarEnabled = false;
            this.CoreWebView2.Settings.IsZoomControlEnabled = false;
            this.CoreWebView2.Settings.IsPinchZoomEnabled = false;
        }

        /// <summary>
        /// Starts the script without awaiting it, so its result and any exception from the returned
        /// task are not observed here.
        /// </summary>
        private void WEBVIEW_ExecuteScript(string script)
        {
            this.ExecuteScriptAsync(script);

        }

        private async Task WEBVIEW_ExecuteScriptAsync(string script)
        {
            await this.ExecuteScriptAsync(script);
        }

        /// <summary>
        /// Goes through CoreWebView2, so it needs initialization to have completed.
        /// </summary>
        private void WEBVIEW_ExecuteScript_CoreWebView(string script)
        {
            this.CoreWebView2.ExecuteScriptAsync(script);
        }

        private async Task WEBVIEW_ExecuteScriptAsync_CoreWebView(string script)
        {
            await this.CoreWebView2.ExecuteScriptAsync(script);
        }

        public static CustomWebViewTest Instance
        {
            get
            {
                // Throws until a control has been constructed; the message says, in Russian, that
                // the WebView was not created.
                if (instance == null)
                {
                    throw new Exception("WebView не был Создан");
                }

                return instance;
            }
        }
    }
}
