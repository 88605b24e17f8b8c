/*
 * Backs the navigation window by holding the current page view model, the selected channel and the
 * side bar's hover flag, and closes the side bar pane on a timer. The constructor starts a
 * repeating ten-second timer and then asks the navigation service for the model titled MainPlayer.
 * The view must pass its NavigationView through SetSideBar before the first tick, since every tick
 * reads that control. It reports hover through SetSideBarMouseOver.
 */
namespace TelvoZo.Components
{
    using ModernWpf.Controls;
    using System;
    using System.Linq;
    using System.Windows.Threading;

    public class NavigationViewWindowViewModel : BaseViewModel
    {

        private BaseViewModel _currentVM;
        public BaseViewModel CurrentVM
        {
            get { return _currentVM; }
            set { _currentVM = value; OnPropertyChanged(nameof(CurrentVM)); }
        }

        private V4.Channel _selectedItem;
        public V4.Channel SelectedItem
        {
            get { return _selectedItem; }
            set { _selectedItem = value; OnPropertyChanged(nameof(SelectedItem)); }
        }

        public NavigationService<NavigationViewWindowViewModel> NavigationService { get; set; }

        public NavigationViewWindowViewModel()
        {
            NavigationService = new NavigationService<NavigationViewWindowViewModel>(this);
            SideBarHookMouseMove();
            // FirstOrDefault yields null when no model has that title, and NavigateTo then
            // receives null.
            NavigationService.NavigateTo(NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault());

        }
        #region SideBar
        /// <summary>
        /// Hook MouseMove
        /// </summary>
        private void SideBarHookMouseMove()
        {
            // Reusing an existing timer keeps a repeated call from attaching the Tick handler
            // twice.
            if (SideBarMouseMoveTimer == null)
            {
                SideBarMouseMoveTimer = new DispatcherTimer();
                SideBarMouseMoveTimer.Tick += MouseMoveTimer_Tick;
                SideBarMouseMoveTimer.Interval = TimeSpan.FromSeconds(10);
            }
            SideBarMouseMoveTimer.Start();
        }

        private bool _sideBarMouseOver;

        public bool SideBarMouseOver
        {
            get { return _sideBarMouseOver; }
            set { _sideBarMouseOver = value; OnPropertyChanged(nameof(SideBarMouseOver)); }
        }

        private DispatcherTimer SideBarMouseMoveTimer;
        private NavigationView navigationView;

        public void SetSideBar(NavigationView value)
        {
            navigationView = value;
            // Selects the second menu item, so the view passed in needs at least two menu items.
            navigationView.SelectedItem = navigationView.MenuItems[1];
        }

        public void SetSideBarMouseOver(bool value)
        {
            SideBarMouseOver = value;
        }
        /// <summary>
        /// Mouse move timer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseMoveTimer_Tick(object sender, EventArgs e)
        {
            // выезд боковой панели
            if (!(navigationView.IsPaneOpen == true && SideBarMouseOver == false))
                return;
            // Reached only when the pane is open and the pointer is off the side bar, so hovering
            // keeps the pane open through each ten-second check.
            navigationView.IsPaneOpen = false;
        }
        #endregion

    }

}
