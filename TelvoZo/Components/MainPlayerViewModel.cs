using System.Windows;

namespace TelvoZo.Components
{
    /// <summary>
    /// Player page: the player and its channel list. Both look up the open NavigationViewWindow
    /// when created.
    /// </summary>
    public class MainPlayerViewModel : BaseViewModel
    {
        public PlayerViewModel CurrentVM { get; } = new PlayerViewModel();
        public TvChannelsViewModel PlaylistVM { get; } = new TvChannelsViewModel();

        private Visibility _playlistVisibility;
        public Visibility PlaylistVisibility
        {
            get { return _playlistVisibility; }
            set { _playlistVisibility = value; OnPropertyChanged(); }
        }
    }
}
