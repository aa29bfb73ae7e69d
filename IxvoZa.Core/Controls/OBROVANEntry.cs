/*
 * An Entry with bindable border colour, border width and corner radius; by default the border has
 * zero width and square corners.
 */
using Xamarin.Forms;

namespace IxvoZa.Core.Controls
{
    // The border is drawn by the platform renderer; these properties only carry the values.
    public class OBROVANEntry : Entry
    {
        /// <summary>
        /// Each CLR property below reads and writes through its BindableProperty, so bindings,
        /// styles and code all see the same value.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(OBROVANEntry), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(OBROVANEntry), 0);
        /// <summary>
        /// Declared as double with a 0d default; a plain 0 would be an int and fail the type check.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(OBROVANEntry), 0d);

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public int BorderWidth { get => (int)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }
}
