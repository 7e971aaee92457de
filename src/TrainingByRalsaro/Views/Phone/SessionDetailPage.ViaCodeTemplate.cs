/*
 * Builds a Xamarin.Forms DataTemplate that shows each item as a vertical stack of two centered
 * white labels. The first is a fixed "Via" caption and the second shows the item's Code value
 * through a binding.
 */
using Rg.Plugins.Popup.Extensions;
using TrainingByRalsaro.Common;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Services;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Phone
{
    public partial class SessionDetailPage : ContentPage
    {
        private static DataTemplate CreateViaCodeTemplate()
        {
            // The factory lambda runs each time the template is instantiated, so every item gets
            // its own layout and labels instead of sharing one view tree.
            return new DataTemplate(() =>
            {
                // Thickness(10, 0) means 10 units of margin on the left and right and none on the
                // top and bottom.
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(10, 0)
                };

                var viaLabel = new Label
                {
                    Text = "Via",
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 16,
                    HeightRequest = 28
                };
                layout.Children.Add(viaLabel);

                var codeLabel = new Label
                {
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 16,
                    HeightRequest = 28
                };
                // The "Code" path is resolved against the BindingContext of each templated item at
                // runtime; if that object has no Code property, the label's text stays empty.
                codeLabel.SetBinding(Label.TextProperty, new Binding("Code"));
                layout.Children.Add(codeLabel);

                return layout;
            });
        }
    }
}
