using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace GRBase.converters
{
    /// <summary>true becomes false and false becomes true, both ways.</summary>
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    /// <summary>A date picker's date to the bound DateTime, keeping the time the source already holds.</summary>
    public class DateTimePickerToDateTimeConverter : IValueConverter
    {
        private DateTime? ultimo;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ultimo = value as DateTime?;
            return ultimo?.Date;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime data)) return null;
            return data.Date + (ultimo?.TimeOfDay ?? TimeSpan.Zero);
        }
    }

    /// <summary>true only when every bound value is true.</summary>
    public class AndConditionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => values.All(v => v is bool b && b);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
