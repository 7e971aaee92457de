/*
 * Builds a list cell that shows a training center row: an icon and a name label side by side
 * inside a styled frame. The label text, icon source and frame border color come from bindings to
 * TCName, IconProfile and BorderColor on the item the cell is bound to. Colors and styles are
 * looked up by key, first in the page's resources and then in the application's.
 */
using Xamarin.Forms;

namespace TrainingByRalsaro.Views
{
    public partial class MyProfilePage : BaseContentPage
    {
        private ViewCell CreateTrainingCenterCell()
        {
            var nameLabel = new Label
            {
                TextColor = (Color)FindResource("LightBlue"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            nameLabel.SetBinding(Label.TextProperty, "TCName");

            var nameLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(20)
            };
            nameLayout.Children.Add(nameLabel);

            var icon = new Image
            {
                WidthRequest = 44,
                HeightRequest = 35,
                HorizontalOptions = LayoutOptions.Start
            };
            icon.SetBinding(Image.SourceProperty, "IconProfile");

            var rowLayout = new StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            rowLayout.Children.Add(icon);
            rowLayout.Children.Add(nameLayout);

            var frame = new Frame
            {
                Style = (Style)FindResource("fhrTraineeInstructor_Frame"),
                Padding = new Thickness(0, 5, 0, 0),
                Margin = new Thickness(0, 5, 0, 5),
                Content = rowLayout
            };
            // Border color follows each bound item, so rows can differ.
            frame.SetBinding(Frame.BorderColorProperty, "BorderColor");

            return new ViewCell { View = frame };
        }

        private object FindResource(string key)
        {
            object value;
            // The page's resources are checked first, so a page entry overrides an application
            // entry with the same key.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            // Null is returned when neither dictionary holds the key.
            return null;
        }
    }
}
