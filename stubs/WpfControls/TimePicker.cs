// Stand-in for MaterialDesignThemes' TimePicker (not served by any registry):
// a text box that edits the time of SelectedTime as HH:mm.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public class TimePicker : TextBox
    {
        public static readonly DependencyProperty SelectedTimeProperty =
            DependencyProperty.Register(nameof(SelectedTime), typeof(DateTime?), typeof(TimePicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public TimePicker()
        {
            // Always shows and parses HH:mm, unlike the MaterialDesignThemes TimePicker, whose
            // format follows its Is24Hours setting, 12-hour by default.
            SetBinding(TextProperty, new Binding(nameof(SelectedTime))
            {
                Source = this,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                StringFormat = "HH:mm",
                ConverterCulture = CultureInfo.CurrentCulture
            });
        }

        public DateTime? SelectedTime
        {
            get => (DateTime?)GetValue(SelectedTimeProperty);
            set => SetValue(SelectedTimeProperty, value);
        }
    }
}
