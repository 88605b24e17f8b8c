/*
 * Shows the list of subscription packs and handles buying one. The constructor fills
 * PacksCollection from App.Config.packs and finds the open NavigationViewWindow, which later steps
 * use for navigation, fading and the embedded web view. On page load, UpdateSubscriptions merges
 * the user's subscriptions into the config packs. Picking a pack hands it to the SinglePackPage
 * view model before navigating there. The buy command sends unauthorized users to the profile
 * component; for everyone else it requests a payment token and renders the payment form in the web
 * view.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using TelvoZo.V4;
using TelvoZo.Components;

namespace TelvoZo.Components
{
    public class PacksViewModel : BaseViewModel
    {
        /// <summary>
        /// The cast gives null if the argument is not a NavigationService for
        /// PacksComponentViewModel.
        /// </summary>
        private NavigationService<PacksComponentViewModel> _navigationService;
        private NavigationViewWindow navigationViewWindow;

        public RelayCommand PacksPageLoadedCommand { get; set; }
        public RelayCommand PacksGridViewSelectionChangedCommand { get; set; }
        public RelayCommand BuySubscriptionCommand { get; set; }

        private ObservableCollection<Pack> _packsCollection;
        public ObservableCollection<Pack> PacksCollection
        {
            get { return _packsCollection; }
            set
            {
                _packsCollection = value;
                OnPropertyChanged();
            }
        }

        public PacksViewModel(object navigationService)
        {
            _navigationService = navigationService as NavigationService<PacksComponentViewModel>;
            // The window is looked up once, at construction, so a NavigationViewWindow opened
            // later is not found; the field is null if none is open at that moment.
            navigationViewWindow = Application.Current.Windows.Cast<Window>().Where(window => window is NavigationViewWindow).FirstOrDefault() as NavigationViewWindow;

            // The collection holds the same Pack objects as App.Config.packs, so flags set on them
            // later in UpdateSubscriptions appear here too.
            PacksCollection = new ObservableCollection<Pack>(App.Config.packs);

            PacksPageLoadedCommand = new RelayCommand(PacksPageLoaded, obj => true);
            PacksGridViewSelectionChangedCommand = new RelayCommand(PacksGridViewSelectionChanged, obj => true);
            BuySubscriptionCommand = new RelayCommand(BuySubscription, obj => true);
        }

        private void PacksPageLoaded(object obj)
        {
            // Records the purchase source for metrics, then refreshes paid state from the latest
            // subscription data.
            App.moduleAppMetrcia.SetSubscribeSource("список подписок");
            UpdateSubscriptions();
        }

        private void PacksGridViewSelectionChanged(object obj)
        {
            // Only the first newly selected item is used, and an event that only deselects
            // (AddedItems empty) does nothing.
            if (obj is SelectionChangedEventArgs e)
            {
                if (e.AddedItems.Count == 0) return;
                Pack item = e.AddedItems[0] as Pack;
                if (item != null)
                {
                    // The single-pack view model gets the pack before navigation, so the page
                    // already has it when shown.
                    SinglePackViewModel singlePackVM = _navigationService.NavigationModels.Where(model => model.Title == "SinglePackPage").FirstOrDefault().RouteViewModel as SinglePackViewModel;
                    singlePackVM.CurrentPack = item;
                    RouteToPackPage();
                }
            }
        }

        private async void BuySubscription(object obj)
        {
            // Unauthorized users are sent to the profile component with navigateProfileType set to
            // Packs, so the profile flow knows it came from here; no payment request is made.
            if (!(Application.Current as App).IsAuthorized())
            {
                // Получаем и вызываем страницу профиля, если не было авторизации
                NavigationViewWindowViewModel mainVM = (navigationViewWindow.DataContext as NavigationViewWindowViewModel);
                NavigationModel nm = mainVM.NavigationService.NavigationModels.Where(model => model.Title == "ProfileComponent").FirstOrDefault();
                ProfileComponentViewModel pcVM = nm.RouteViewModel as ProfileComponentViewModel;
                pcVM.navigateProfileType = ProfileComponentViewModel.NavigateProfileType.Packs;
                mainVM.NavigationService.NavigateTo(nm);
                return;
            }

            try
            {
                // The pack comes from the clicked button's DataContext, so the command must
                // receive the click's RoutedEventArgs; any other parameter does nothing.
                RoutedEventArgs args = obj as RoutedEventArgs;
                if (args != null)
                {
                    Button but = args.Source as Button;
                    if (but != null)
                    {
                        // The window chrome is faded out and a loader shown before the network
                        // call, so the payment form can take the screen.
                        HideInterface();

                        // Запускаем лоадер процесса
                        App.notificationService.ShowDialogLoader();
                        Pack currentPack = (Pack)but.DataContext;
                        // Устанавливаем данные подписки для метрики
                        App.moduleAppMetrcia.SetCurrentPack(currentPack);

                        // Отправляем запрос на создание токена подтверждения
                        var data = new System.Collections.Generic.Dictionary<string, string>();
                        // Only the pack id is sent; for example, a pack with id 3 sends pack_id
                        // "3".
                        data.Add("pack_id", currentPack.id.ToString());

                        var response = await App.appRequest.requestPayment.PerformPayment(data);
                        // The raw response is parsed into PaymentResponse, and only its
                        // confirmation_token is used below.
                        var responseParsed = Newtonsoft.Json.JsonConvert.DeserializeObject<PaymentResponse>(response.ToString());

                        if (!string.IsNullOrWhiteSpace(responseParsed.confirmation_token))
                        {
                            // Mouse-move handling is unhooked and SourceChanged is subscribed so
                            // the window can follow the web view's navigation during payment. The
                            // token is JavaScript-string-encoded before it goes into the
                            // single-quoted script call, together with a local return URL built
                            // from the configured HttpPort.
                            navigationViewWindow.UnHookMouseMove();
                            navigationViewWindow.webView.CoreWebView2.SourceChanged += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2SourceChangedEventArgs>(navigationViewWindow.CoreWebView2_SourceChanged);
                            await navigationViewWindow.WEBVIEW__ExecuteScriptAsync("renderPaymentForm('" + HttpUtility.JavaScriptStringEncode(responseParsed.confirmation_token) + "', '" + $"http://localhost:{Properties.Settings.Default.HttpPort}/?page=payment" + "')");
                            // window.chrome.webview.postMessage runs inside the page and sends
                            // 'payment-show' back to the host's WebView2 message handler once the
                            // form is rendered.
                            await navigationViewWindow.WEBVIEW__ExecuteScriptAsync("window.chrome.webview.postMessage('payment-show');");
                        }

                        App.notificationService.HideDialog();
                    }
                }
            }
            catch { }
        }

        private void HideInterface()
        {
            // Closes the navigation pane and fades out the title bar, the navigation view and the
            // EPG/packs container, each over 200 ms.
            navigationViewWindow.navigationView.IsPaneOpen = false;
            Utils.FadeOut(navigationViewWindow.TitleBar, 200);
            Utils.FadeOut(navigationViewWindow.navigationView, 200);
            Utils.FadeOut(navigationViewWindow.controlsEpgPacksContainer, 200);
        }

        private void RouteToPackPage()
        {
            NavigationModel nm = _navigationService.NavigationModels.Where(model => model.Title == "SinglePackPage").FirstOrDefault();
            _navigationService.NavigateTo(nm);
        }

        public void UpdateSubscriptions()
        {
            // The list is copied, but the packs are not: they are the same objects as in
            // App.Config.packs, so the flags set below change the config entries themselves.
            var packsCollectionConfig = new System.Collections.Generic.List<Pack>(App.Config.packs);
            var packsCollectionSub = new System.Collections.Generic.List<Pack>();

            // If PacksFromSub or its data is null, the subscription list stays empty and no pack
            // is marked paid.
            if (App.PacksFromSub != null && App.PacksFromSub.data != null)
            {
                packsCollectionSub = new System.Collections.Generic.List<Pack>(App.PacksFromSub.data);
            }

            if ((Application.Current as App).IsAuthorized())
            {
                // Each config pack is matched to subscriptions by id == pack_id. A match copies
                // autopay, begin, end, cancel_available and unsubscribe and sets paid; a config
                // pack with no match keeps the paid value it already had. For example, config ids
                // {1, 2} with one subscription of pack_id 2 marks only pack 2 paid.
                foreach (Pack packFromConfig in packsCollectionConfig)
                {
                    foreach (Pack packFromSub in packsCollectionSub)
                    {
                        if (packFromConfig.id == packFromSub.pack_id)
                        {
                            packFromConfig.autopay = packFromSub.autopay;
                            packFromConfig.begin = packFromSub.begin;
                            packFromConfig.end = packFromSub.end;
                            packFromConfig.cancel_available = packFromSub.cancel_available;
                            packFromConfig.unsubscribe = packFromSub.unsubscribe;

                            packFromConfig.paid = true;
                        }
                    }
                }
                // A new collection instance is assigned so the setter raises PropertyChanged and
                // bound views rebind.
                PacksCollection = new ObservableCollection<Pack>(packsCollectionConfig);
            } else
            {
                // When the user is not authorized, paid flags are cleared only if PacksFromSub is
                // null; otherwise PacksCollection is left as it is.
                if (App.PacksFromSub == null)
                {
                    foreach (Pack packFromConfig in packsCollectionConfig)
                    {
                        packFromConfig.paid = false;
                    }
                    PacksCollection = new ObservableCollection<Pack>(packsCollectionConfig);
                }
            }
        }

        public Pack UpdateCurrentPack(Pack currentPack)
        {
            // Returns the pack in the current collection with the same id, or null if there is
            // none; the argument is used only for its id.
            return PacksCollection.Where(pack => pack.id == currentPack.id).FirstOrDefault();
        }
    }
}
