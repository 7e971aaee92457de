/*
 * Builds two Xamarin.Forms item templates for the planning page. Each template returns a new view
 * tree per item, and its labels bind by property name to that item's binding context. The missions
 * template puts the last name, a colon and a missions string in one row. The via template stacks a
 * fixed "Via" caption above a bound code.
 */
namespace TrainingByRalsaro.Views.Tablet {
    using Xamarin.Forms;

    public partial class PlanningPage : BaseContentPage {
        private static DataTemplate CreateMissionsTemplate() {
            // The factory runs for every item view created, so no label instance is shared between
            // items.
            return new DataTemplate(() => {
                Label lastNameLabel = new Label();
                lastNameLabel.SetBinding(Label.TextProperty, "LastName");
                lastNameLabel.FontSize = 14;
                // Tail truncation cuts long names off at the end instead of letting them wrap the
                // row.
                lastNameLabel.LineBreakMode = LineBreakMode.TailTruncation;

                Label separatorLabel = new Label();
                separatorLabel.Text = ":";
                separatorLabel.FontSize = 14;
                // Only the colon hides when HasMissions is false; the missions label stays
                // visible, so its bound text alone decides what follows the name.
                separatorLabel.SetBinding(VisualElement.IsVisibleProperty, "HasMissions");

                Label missionsLabel = new Label();
                missionsLabel.SetBinding(Label.TextProperty, "MissionsStr");
                missionsLabel.FontSize = 14;
                missionsLabel.LineBreakMode = LineBreakMode.TailTruncation;

                StackLayout layout = new StackLayout();
                layout.Orientation = StackOrientation.Horizontal;
                layout.Children.Add(lastNameLabel);
                layout.Children.Add(separatorLabel);
                layout.Children.Add(missionsLabel);
                return layout;
            });
        }

        private static DataTemplate CreateViaTemplate() {
            return new DataTemplate(() => {
                StackLayout layout = new StackLayout();
                layout.Orientation = StackOrientation.Vertical;
                // Thickness(10, 0) gives 10 units left and right and none above or below.
                layout.Margin = new Thickness(10, 0);

                Label viaLabel = new Label();
                viaLabel.Text = "Via";
                viaLabel.TextColor = Color.White;
                viaLabel.HorizontalOptions = LayoutOptions.Center;
                viaLabel.VerticalOptions = LayoutOptions.Center;
                viaLabel.FontSize = 16;
                // Both labels request a height of 28, giving two fixed-height rows stacked
                // vertically.
                viaLabel.HeightRequest = 28D;
                layout.Children.Add(viaLabel);

                Label codeLabel = new Label();
                codeLabel.SetBinding(Label.TextProperty, "Code");
                codeLabel.TextColor = Color.White;
                codeLabel.HorizontalOptions = LayoutOptions.Center;
                codeLabel.VerticalOptions = LayoutOptions.Center;
                codeLabel.FontSize = 16;
                codeLabel.HeightRequest = 28D;
                layout.Children.Add(codeLabel);
                return layout;
            });
        }
    }
}
