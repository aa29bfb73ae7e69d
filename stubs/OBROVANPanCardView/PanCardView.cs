// Stand-in for the OBROVANPanCardView package (namespaces PanCardView, PanCardView.Controls): the banner carousel of the home page and its
// indicator and arrow controls. Nothing is drawn or animated here; the carousel shows the selected
// item (the first one once items arrive) built from ItemTemplate, with its controls over it, so a headless
// host can see and tap them; tapping an arrow selects the previous or next item.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace PanCardView
{
    [ContentProperty(nameof(Children))]
    public class CarouselView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselView),
            propertyChanged: (b, o, n) => ((CarouselView)b).SelecionarPrimeiro());

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselView),
            propertyChanged: (b, o, n) => ((CarouselView)b).MostrarAtual());

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CarouselView),
            defaultBindingMode: BindingMode.TwoWay, propertyChanged: (b, o, n) => ((CarouselView)b).MostrarAtual());

        /// <summary>
        /// SlideShowDuration is only stored in this stub, and the selected card never changes by
        /// itself; in PanCardView a positive value makes the carousel advance to the next card on a
        /// timer.
        /// </summary>
        public static readonly BindableProperty SlideShowDurationProperty = BindableProperty.Create(nameof(SlideShowDuration), typeof(int), typeof(CarouselView), 0);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int SlideShowDuration { get => (int)GetValue(SlideShowDurationProperty); set => SetValue(SlideShowDurationProperty, value); }

        // The controls laid over the cards (indicators, arrows).
        public IList<View> Children { get; } = new List<View>();

        List<object> Itens => ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        void SelecionarPrimeiro()
        {
            var itens = Itens;
            if (SelectedItem == null || !itens.Contains(SelectedItem))
                SelectedItem = itens.FirstOrDefault();
        }

        void MostrarAtual()
        {
            var view = SelectedItem != null ? ItemTemplate?.CreateContent() as View : null;
            if (view != null)
                view.BindingContext = SelectedItem;
            var grade = new Grid();
            foreach (var filho in new[] { view }.Concat(Children).Where(v => v != null))
                grade.Children.Add(filho);
            Content = grade;
        }

        internal void Mover(int passo)
        {
            var itens = Itens;
            int i = itens.IndexOf(SelectedItem) + passo;
            if (i >= 0 && i < itens.Count)
                SelectedItem = itens[i];
        }
    }
}

namespace PanCardView.Controls
{
    public class IndicatorsControl : ContentView
    {
    }

    public class ArrowControl : ContentView
    {
        /// <summary>
        /// ToFadeDuration is kept but never read here, so the arrows always stay visible; in
        /// PanCardView the arrows fade out after this many milliseconds.
        /// </summary>
        public static readonly BindableProperty ToFadeDurationProperty = BindableProperty.Create(nameof(ToFadeDuration), typeof(int), typeof(ArrowControl), 0);

        public int ToFadeDuration { get => (int)GetValue(ToFadeDurationProperty); set => SetValue(ToFadeDurationProperty, value); }

        protected ArrowControl(int passo) =>
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => (Parent?.Parent as CarouselView)?.Mover(passo)) });
    }

    public class LeftArrowControl : ArrowControl
    {
        public LeftArrowControl() : base(-1) { }
    }

    public class RightArrowControl : ArrowControl
    {
        public RightArrowControl() : base(1) { }
    }
}
