/*
 * A Label with a bindable corner radius that defaults to 0d and can be read by its renderer.
 */
using Xamarin.Forms;

namespace IxvoZa.Core.Controls
{
    public class OBROVANLabel : Label
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(OBROVANLabel), 0d);

        public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }
}
