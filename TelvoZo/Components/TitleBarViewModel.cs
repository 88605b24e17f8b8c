using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace TelvoZo.Components
{
    /// <summary>
    /// Title bar state: the hosting window and the channel search suggestions.
    /// </summary>
    public class TitleBarViewModel : BaseViewModel
    {
        private readonly ECurrentWindow currentWindow;

        public TitleBarViewModel(ECurrentWindow currentWindow)
        {
            this.currentWindow = currentWindow;
        }

        /// <summary>
        /// The open window of the hosting kind, looked up when read.
        /// </summary>
        public Window Window
        {
            get
            {
                if (currentWindow == ECurrentWindow.NavigationViewWindow)
                    return Application.Current.Windows.OfType<NavigationViewWindow>().FirstOrDefault();
                return Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            }
        }

        private ObservableCollection<V4.Channel> _searchSource = new ObservableCollection<V4.Channel>();
        public ObservableCollection<V4.Channel> SearchSource
        {
            get { return _searchSource; }
            set { _searchSource = value; OnPropertyChanged(); }
        }
    }
}
