/*
 * Pairs a title with the view model shown for that destination.
 */
using System.Reflection.Emit;

namespace TelvoZo.Components
{
    public class NavigationModel
    {
        public string Title { get; set; }
        public BaseViewModel RouteViewModel { get; set; }
    }
}
