/*
 * A WPF Grid whose constructor builds its content by calling InitializeComponent.
 */
using System.Windows.Controls;

namespace TelvoZo
{
    public partial class ExceptionGrid : Grid
    {
        public ExceptionGrid() => InitializeComponent();
    }
}
