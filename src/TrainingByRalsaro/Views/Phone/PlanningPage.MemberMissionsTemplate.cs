/*
 * Builds the Xamarin.Forms row template for a member's missions: one horizontal line holding the
 * member's last name, a colon and a missions text, each bound by property name to the row's item.
 */
using TrainingByRalsaro.Views;
using TrainingByRalsaro.ViewModels;
using TrainingByRalsaro.Common.Controls;
using Xamarin.Forms;

namespace TrainingByRalsaro.Views.Phone
{
	/// <summary>
	/// Interaction logic for PlanningPage.xaml
	/// </summary>
	public partial class PlanningPage : BaseContentPage
	{
		private static DataTemplate CreateMemberMissionsTemplate()
		{
			// The lambda runs once per realized item, so each row gets its own set of labels.
			return new DataTemplate(() =>
			{
				var layout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal
				};

				var lastNameLabel = new Label
				{
					FontSize = 14,
					LineBreakMode = LineBreakMode.TailTruncation
				};
				lastNameLabel.SetBinding(Label.TextProperty, "LastName");
				layout.Children.Add(lastNameLabel);

				var separatorLabel = new Label
				{
					Text = ":",
					FontSize = 14
				};
				// The colon shows only when HasMissions is true.
				separatorLabel.SetBinding(VisualElement.IsVisibleProperty, "HasMissions");
				layout.Children.Add(separatorLabel);

				var missionsLabel = new Label
				{
					FontSize = 14,
					LineBreakMode = LineBreakMode.TailTruncation
				};
				missionsLabel.SetBinding(Label.TextProperty, "MissionsStr");
				layout.Children.Add(missionsLabel);

				return layout;
			});
		}
	}
}
