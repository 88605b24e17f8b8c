using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TelvoZo
{
    /// <summary>
    /// Base of the bindable models and page view models.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
