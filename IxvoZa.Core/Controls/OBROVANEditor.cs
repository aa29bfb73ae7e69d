/*
 * An Editor with bindable border colour, border width and corner radius, so these can be set in
 * XAML or bound; the properties only store the values for whatever renders the control.
 */
using Xamarin.Forms;

namespace IxvoZa.Core.Controls
{
    public class OBROVANEditor : Editor
    {
        /// <summary>
        /// The defaults are Color.Default, 0 and 0d; the 0d literal matters because a default's
        /// type must match the property's declared double.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(OBROVANEditor), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(OBROVANEditor), 0);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(OBROVANEditor), 0d);

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public int BorderWidth { get => (int)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }
}
