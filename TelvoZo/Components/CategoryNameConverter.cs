using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace TelvoZo.Components
{
    /// <summary>
    /// A channel group's category id as the category's name_ru from the config; the id itself when
    /// the config has no such category.
    /// </summary>
    public class CategoryNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return App.Config?.categories?.FirstOrDefault(category => category.id == value as int?)?.name_ru ?? value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
