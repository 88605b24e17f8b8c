/*
 * Lets the window drive the player page. Most methods look up the MainPlayerViewModel, either
 * among the navigation models by its title or as the current page, then set visibility, pause
 * state or the bitrate list on its nested CurrentVM, doing nothing when either level is null.
 * GetCurrentBitrate picks a quality from the global setting and a per-channel saved choice. A
 * no-internet overlay is added to mainGrid and held in noInternetGrid so the connection check can
 * remove it later, and the overlay's callback re-runs that check. The rest opens the support
 * dialog and forwards side bar hover to the view model.
 */
using TelvoZo.Components;
using ModernWpf;
using ModernWpf.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Media;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Point = System.Windows.Point;
using StringBuilder = System.Text.StringBuilder;
using ScrollViewer = System.Windows.Controls.ScrollViewer;
using Timer = System.Timers.Timer;
using TelvoZo.V4;

namespace TelvoZo
{
    public partial class NavigationViewWindow : Window
    {
        public void SetPlayerProgressRingVisibility(Visibility visibility)
        {
            // Looks the player up by its navigation title rather than by CurrentVM, so this also
            // reaches the player when another page is showing; SetPlayerPlayPauseStatus uses the
            // same lookup.
            var viewModel = (DataContext as NavigationViewWindowViewModel).NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault().RouteViewModel as MainPlayerViewModel;
            if (viewModel != null)
            {
                var vm = viewModel.CurrentVM;
                if (vm != null)
                {
                    vm.IsPlayerProgressRingVisibility = visibility;
                }
            }
        }

        public void SetPlayerPlayPauseStatus(bool status)
        {
            var viewModel = (DataContext as NavigationViewWindowViewModel).NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault().RouteViewModel as MainPlayerViewModel;
            if (viewModel != null)
            {
                var vm = viewModel.CurrentVM;
                if (vm != null)
                {
                    vm.IsPaused = status;
                }
            }
        }

        public void ShowPlaylist()
        {
            // Unlike the two setters above, this acts only when the player is the current page;
            // otherwise nothing changes.
            var viewModel = (DataContext as NavigationViewWindowViewModel).CurrentVM as MainPlayerViewModel;
            if (viewModel != null)
            {
                var vm = viewModel.CurrentVM;
                if (vm != null)
                {
                    // Full-screen controls are hidden while the playlist shows, and HidePlaylist
                    // sets both back the opposite way.
                    vm.IsFullScreenModeControlsVisbile = Visibility.Collapsed;
                }
                viewModel.PlaylistVisibility = Visibility.Visible;
            }
        }

        public void HidePlaylist()
        {
            var viewModel = (DataContext as NavigationViewWindowViewModel).CurrentVM as MainPlayerViewModel;
            if (viewModel != null)
            {
                var vm = viewModel.CurrentVM;
                if (vm != null)
                {
                    vm.IsFullScreenModeControlsVisbile = Visibility.Visible;
                }
                viewModel.PlaylistVisibility = Visibility.Collapsed;
            }
        }

        public void ShowVolumeTextPlayer()
        {
            var viewModel = (DataContext as NavigationViewWindowViewModel).CurrentVM as MainPlayerViewModel;
            if (viewModel != null)
            {
                var vm = viewModel.CurrentVM;
                if (vm != null)
                {
                    // Writes only when the container isn't already visible; this method never
                    // hides it.
                    if (vm.IsVolumeContainerVisibility != Visibility.Visible)
                    {
                        vm.IsVolumeContainerVisibility = Visibility.Visible;
                    }
                }
            }
        }

        public void SetBitratesToPlayer(ObservableCollection<Bitrate> bitrates)
        {

            var viewModel = (DataContext as NavigationViewWindowViewModel).CurrentVM as MainPlayerViewModel;
            if (viewModel != null)
            {
                var vm = viewModel.CurrentVM;
                if (vm != null)
                {
                    vm.Bitrates = bitrates;
                }
            }
        }

        public Bitrate GetCurrentBitrate()
        {
            // Default choice: the bitrate whose fullname equals the saved quality setting, or null
            // if none does.
            Bitrate bitrate = Bitrates.Where(bts => bts.fullname != null && bts.fullname.Equals(TelvoZo.Properties.Settings.Default.QualityFullname)).FirstOrDefault();

            if (TelvoZo.Properties.Settings.Default.SaveQualitySettings)
            {
                // With per-channel saving on, a name stored for this channel replaces the default
                // choice. For example, if the stored name matches no bitrate, bitrate becomes null
                // even when the fullname match existed, and the fallback below picks the first
                // entry.
                if (App.SettingsSavedQuality.ChannelsQualityDictionary.ContainsKey(CurrentChannelV4.our_id.Value))
                {
                    bitrate = Bitrates.Where(bts => bts.name != null && bts.name.Equals(App.SettingsSavedQuality.ChannelsQualityDictionary[CurrentChannelV4.our_id.Value])).FirstOrDefault();
                }
            }
            if (bitrate == null)
            {
                // Bitrates must hold at least one entry here, since First throws on an empty
                // sequence.
                bitrate = Bitrates.First();
            }

            return bitrate;
        }

        /// <summary>
        /// Overlay added to mainGrid by ShowNoInternetGrid, or null when none is shown; it is
        /// cleared after removal so a later online check skips the removal.
        /// </summary>
        private Grid noInternetGrid;

        /// <summary>
        /// Offline: ShowNoInternetGrid shows the no-internet overlay. Online: that overlay goes if it
        /// is shown.
        /// No dialog is closed.
        /// </summary>
        private void NEW_VideoWating_InternetConnect()
        {
            if (!Utils.IsInternetAvailable)
            {
                ShowNoInternetGrid();
            }
            else if (noInternetGrid != null)
            {
                mainGrid.Children.Remove(noInternetGrid);
                noInternetGrid = null;
            }
        }

        private async void ShowNoInternetGrid()
        {
            App.moduleAppMetrcia.SendToDev_Source = "список каналов";
            // The callback removes the first ExceptionGrid found in this window's visual tree and
            // re-runs the connection check. If the connection is still down, a new overlay is
            // shown; otherwise the stored one is removed.
            Grid noVideoGrid = Utils.NEW_ShowEthernetGrid(async () =>
            {
                ExceptionGrid container = Utils.FindVisualChild<ExceptionGrid>(this);
                mainGrid.Children.Remove(container);

                NEW_VideoWating_InternetConnect();
            });
            // Stored before the grid is added, so NEW_VideoWating_InternetConnect can find and
            // remove this exact grid.
            noInternetGrid = noVideoGrid;

            noVideoGrid.MouseMove += BackgroundButton_MouseMove;
            // Any ExceptionGrid already in the window is taken out before the new overlay is
            // added.
            var existingExceptionGrid = Utils.FindVisualChild<ExceptionGrid>(this);
            if (existingExceptionGrid != null)
            {
                mainGrid.Children.Remove(existingExceptionGrid);                
            }

            mainGrid.Children.Add(noVideoGrid);
            Utils.FadeIn(noVideoGrid, 200);
        }
        
        private async Task SupportUsBtn_Click()
        {
            var dialog = new SupportDialog
            {
                DataContext = new SupportViewModel()
            };

            // Focus is requested when the dialog opens, and again 200 ms after it has loaded.
            dialog.Opened += async (ContentDialog sender, ContentDialogOpenedEventArgs args) =>
            {
                dialog.Focus();
            };

            dialog.Loaded += async (object sender, RoutedEventArgs e) =>
            {
                await Task.Delay(200);
                dialog.Focus();
            };

            var result = await dialog.ShowAsync();

            // None is the result when neither dialog button was chosen; Hide is then called on the
            // dialog.
            if (result == ContentDialogResult.None)
            {
                dialog.Hide();
            }

            // Runs after the dialog closes, whatever the result, and sets the app accent color to
            // a fixed value.
            ThemeManager.Current.AccentColor = (Color)ColorConverter.ConvertFromString("#00D700");
        }

        /// <summary>
        /// The side bar's hover state goes to the view model as true here and as false on leave.
        /// </summary>
        private void navigationView_MouseEnter(object sender, MouseEventArgs e)
        {
            (DataContext as NavigationViewWindowViewModel).SetSideBarMouseOver(true);
        }

        private void navigationView_MouseLeave(object sender, MouseEventArgs e)
        {
            (DataContext as NavigationViewWindowViewModel).SetSideBarMouseOver(false);
        }
    }
}
