// Stand-in for Xceed's Extended WPF Toolkit DropDownButton (not served by any registry):
// a button that opens its DropDownContent in a popup below it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Each click opens a popup below, its content taken once on first click; Xceed's popup tracks
    /// DropDownContent changes.
    /// </summary>
    public class DropDownButton : Button
    {
        public static readonly DependencyProperty DropDownContentProperty =
            DependencyProperty.Register(nameof(DropDownContent), typeof(object), typeof(DropDownButton));

        private readonly Popup popup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };

        public object DropDownContent
        {
            get => GetValue(DropDownContentProperty);
            set => SetValue(DropDownContentProperty, value);
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (popup.Child == null)
            {
                popup.PlacementTarget = this;
                popup.Child = new Border { Child = DropDownContent as UIElement, Background = System.Windows.Media.Brushes.White };
            }
            popup.IsOpen = true;
        }
    }
}
