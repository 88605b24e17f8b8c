/*
 * Backs a picture-in-picture overlay whose entry container is shown on mouse enter or movement and
 * hidden on mouse leave or 5 seconds after the last movement. Mouse-down, close and exit commands
 * hand off to the NavigationViewWindow found among the open windows at construction. The volume
 * command toggles mute through the persisted settings, remembering the previous level in
 * VolumeBeforeMute. Every command can always execute.
 */
using ModernWpf.Controls;
using ModernWpf.Controls.Primitives;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace TelvoZo.Components
{
    public class PIPViewModel : BaseViewModel
    {
        private Visibility _pipEntryContainerVisibility;

        public RelayCommand PIPMouseEnterCommand { get; set; }
        public RelayCommand PIPMouseLeaveCommand { get; set; }
        public RelayCommand PIPMouseDownCommand { get; set; }
        public RelayCommand PIPMouseMoveCommand { get; set; }
        public RelayCommand PIPCloseCommand { get; set; }
        public RelayCommand PIPVolumeIconCommand { get; set; }
        public RelayCommand PIPExitFromCommand { get; set; }


        NavigationViewWindow navigationViewWindow { get; set; }

        public PIPViewModel()
        {
            // Looked up once here; the forwarding commands keep using this reference, so a
            // NavigationViewWindow opened later is not seen.
            navigationViewWindow = Application.Current.Windows.Cast<Window>().Where(window => window is NavigationViewWindow).FirstOrDefault() as NavigationViewWindow;
            PIPMouseEnterCommand = new RelayCommand(PIPMouseEnter, (obj) => { return true; });
            PIPMouseLeaveCommand = new RelayCommand(PIPMouseLeave, (obj) => { return true; });
            PIPMouseDownCommand = new RelayCommand(PIPMouseDown, (obj) => { return true; });
            PIPMouseMoveCommand = new RelayCommand(PIPMouseMove, (obj) => { return true; });
            PIPCloseCommand = new RelayCommand(PIPClose, (obj) => { return true; });
            PIPVolumeIconCommand = new RelayCommand(VolumeChange, (obj) => { return true; });
            PIPExitFromCommand = new RelayCommand(ExitFrom, (obj) => { return true; });
        }

        private void PIPMouseEnter(object obj)
        {
            PIPEntryContainerVisibility = Visibility.Visible;
        }

        private void PIPMouseLeave(object obj)
        {
            PIPEntryContainerVisibility = Visibility.Hidden;
        }

        private void PIPMouseDown(object obj)
        {
            // Only MouseButtonEventArgs are forwarded, with a null sender; any other parameter
            // does nothing.
            MouseButtonEventArgs e = obj as MouseButtonEventArgs;
            if (e != null)
            {
                navigationViewWindow.CaptionButton_PreviewMouseDown(null, e);
            }
        }


        public Visibility PIPEntryContainerVisibility
        {
            get { return _pipEntryContainerVisibility; }
            set
            {
                _pipEntryContainerVisibility = value;
                // Notification is raised on every set, even when the value is unchanged.
                OnPropertyChanged("PIPEntryContainerVisibility");
            }
        }

        DispatcherTimer pipMouseMoveTimer;

        private void PIPMouseMove(object obj)
        {
            PIPEntryContainerVisibility = Visibility.Visible;
            StartMouseMoveTime();
        }

        /// <summary>
        /// Each call restarts the 5-second countdown, so hiding follows the last movement: moves at
        /// 0 s and 3 s hide the container at 8 s.
        /// </summary>
        private void StartMouseMoveTime()
        {

            if (pipMouseMoveTimer == null)
            {
                pipMouseMoveTimer = new DispatcherTimer();

                pipMouseMoveTimer.Tick -= new EventHandler(MouseMoveTick);
                pipMouseMoveTimer.Tick += new EventHandler(MouseMoveTick);

                pipMouseMoveTimer.Interval = TimeSpan.FromMilliseconds(5000);
            }
            else
            {
                if (pipMouseMoveTimer.IsEnabled)
                {
                    pipMouseMoveTimer.Stop();
                }
            }
            pipMouseMoveTimer.Start();
        }

        /// <summary>
        /// The timer is not stopped here, so it keeps ticking every 5 seconds and setting Hidden
        /// until the next movement restarts it.
        /// </summary>
        private void MouseMoveTick(object sender, EventArgs e)
        {
            PIPEntryContainerVisibility = Visibility.Hidden;
        }

        private void PIPClose(object obj)
        {
            navigationViewWindow.Close_Click();
        }

        private void VolumeChange(object obj)
        {
            // Example: Volume 40 becomes 0 with VolumeBeforeMute 40, and the next call restores
            // 40; the settings are changed but not saved here.
            if (Properties.Settings.Default.Volume > 0)
            {
                Properties.Settings.Default.VolumeBeforeMute = Properties.Settings.Default.Volume;
                Properties.Settings.Default.Volume = 0;
            }
            else
            {
                Properties.Settings.Default.Volume = Properties.Settings.Default.VolumeBeforeMute;
            }
        }


        private void ExitFrom(object obj)
        {
            // Both arguments are passed as null.
            navigationViewWindow.ExitPictureInPicture_Click(null, null);
        }
    }
}
