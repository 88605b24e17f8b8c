using System.Windows;

namespace TelvoZo
{
    public partial class App : Application
    {
    }
}
