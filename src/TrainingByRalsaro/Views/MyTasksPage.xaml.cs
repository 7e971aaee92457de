/*
 * Shows a trainee's tasks as nested course, group and task layouts built in code, whose visibility
 * and check marks come from bindings on the view models. The constructor subscribes to the
 * MyTasksLoaded message. Each time a loaded view model arrives, the handler rebuilds the toolbar,
 * makes that model the binding context and calls LoadTaskList to regenerate the tree. The Refresh
 * toolbar action saves the current state to a file, checks reachability and login, reloads the
 * tasks and sends MyTasksLoaded again, so the page's own subscription redraws it. LoadTaskList
 * builds three lists through BuildSpecificTaskList, which uses GetCourseHeader, GetGroupHeader and
 * GetTasks for each level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MyTasksPage : BaseContentPage {

	/// <summary>
	/// Replaced whenever a MyTasksLoaded message arrives. The layouts built in code capture the
	/// instance that is current when they are built, so they must be rebuilt after each
	/// replacement, which LoadTaskList does.
	/// </summary>
	public MyTasksViewModel MyTasksViewModel { get; set; }

	public MyTasksPage() {
		InitializeComponent();
		Title = "My Tasks";
		MyTasksViewModel = new MyTasksViewModel();
		// The binding context is set on Content, not on the page. Until the first loaded message
		// replaces it, the XAML content binds to this empty view model.
		Content.BindingContext = MyTasksViewModel;

		// Runs for every MyTasksLoaded message from any MyTasksViewModel sender, including the one
		// that Refresh sends below. Clearing the toolbar first stops repeated loads from adding
		// duplicate buttons.
		MessagingCenter.Subscribe<MyTasksViewModel>(this, Enums.MessagingCenterKey.MyTasksLoaded.ToString(), (myTasksViewModel) => {
			ToolbarItems.Clear();
			ToolbarItems.Add(new ToolbarItem("History", "history.png", async () => {
				await Navigation.PushModalAsync(new Phone.CoursesPage(new CourseViewModel(), true));
			}, ToolbarItemOrder.Default, 0));
			ToolbarItems.Add(new ToolbarItem("Refresh", "refresh.png", async () => {
				// The current state is saved before the network check, so local changes such as
				// checked tasks are written to the file even when the refresh later stops for lack
				// of connection or login.
				string serializedTasks = JsonConvert.SerializeObject(MyTasksViewModel);
				DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.TraineeTasks.ToString(), serializedTasks);
				bool isReachable = await BackendHelper.IsReachable(null, true, true);
				if (isReachable) {
					MyTasksViewModel.IsBusy = true;
					bool mustLogin = false;
					// A login is needed when no expiration date is stored or when the stored one
					// has passed. For example, an expiration of 10:00 with the clock at 10:05 sets
					// mustLogin.
					if (Application.Current.Properties.ContainsKey(Enums.ApplicationProperties.TokenExpirationDate.ToString())) {
						DateTime expirationDate = (DateTime)Application.Current.Properties[Enums.ApplicationProperties.TokenExpirationDate.ToString()];
						if (DateTime.Now > expirationDate) {
							mustLogin = true;
						}
					} else {
						mustLogin = true;
					}
					// This instance is overwritten by LoadTraineeTasks on both success paths; a
					// failed login returns before it is used.
					MyTasksViewModel traineeTasks = new MyTasksViewModel();
					if (mustLogin) {
						LoginResult loginResult = await SubscriptionHelper.Login(null, null, true);
						if (loginResult.IsOk) {
							traineeTasks = await TraineeTasksHelper.LoadTraineeTasks(true, true, true, true);
						} else {
							// IsBusy has to be reset here because the early return skips
							// LoadTaskList, which otherwise clears it.
							MyTasksViewModel.IsBusy = false;
							MessagingCenter.Send<string>("Login failed. Please try later.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
							return;
						}
					} else {
						traineeTasks = await TraineeTasksHelper.LoadTraineeTasks(true, true, true, true);
					}
					// Copies the selected tab to the reloaded model so the user stays on the same
					// list after a refresh.
					traineeTasks.SelectedMyTasksType = MyTasksViewModel.SelectedMyTasksType;
					// The result is sent as a message instead of being assigned directly. It then
					// passes through the subscription above, which rebuilds the toolbar, binding
					// context and list and clears IsBusy.
					MessagingCenter.Send<MyTasksViewModel>(traineeTasks, Enums.MessagingCenterKey.MyTasksLoaded.ToString());
				} else {
					MessagingCenter.Send<string>("No network connection. Please try later.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
				}
			}, ToolbarItemOrder.Default, 0));
			ToolbarItems.Add(new ToolbarItem("Help", "menuaboutwhite.png", async () => {
				await Navigation.PushModalAsync(new Help("Help My Tasks", true, false, false));
			}, ToolbarItemOrder.Default, 0));
			// The global counts are computed before the model becomes the binding context.
			myTasksViewModel.CalculateGlobalNbTasks();
			MyTasksViewModel = myTasksViewModel;
			Content.BindingContext = MyTasksViewModel;
			// The tree is built from scratch because its layouts are created from the model's
			// lists rather than bound to them as collections.
			LoadTaskList();
		});

		// The string payload is ignored; the message only triggers RefreshDataToSave on the
		// current view model.
		MessagingCenter.Subscribe<string>(this, Enums.MessagingCenterKey.TaskChecked.ToString(), (res) => {
			MyTasksViewModel.RefreshDataToSave();
		});
	}

	protected override void OnAppearing() {
		base.OnAppearing();
		DependencyService.Get<IGoogleAnalyticsHelper>().TrackPage(ExtensionMethods.GetStringValue(Enums.TrackingPage.TraineeTasks));
	}

	private void OnHeaderTapped(object sender, EventArgs e) {
		// The tap's parameter is cast straight to MyTasksTypeEnum, so a header whose parameter is
		// any other type throws InvalidCastException here.
		MyTasksViewModel.SelectedMyTasksType = (Enums.MyTasksTypeEnum)(e as TappedEventArgs).Parameter;
	}

	/// <summary>
	/// All three lists are built up front and bound to IsAttendanceSelected, IsPtrSelected and
	/// IsAssessmentSelected. Switching tabs only changes visibility and rebuilds nothing.
	/// </summary>
	private void LoadTaskList() {
		ScrollView scrollView = new ScrollView();
		StackLayout content = new StackLayout {
			VerticalOptions = LayoutOptions.FillAndExpand,
			HorizontalOptions = LayoutOptions.FillAndExpand,
			Padding = new Thickness(0),
			Spacing = 0
		};

		StackLayout attendanceList = BuildSpecificTaskList(MyTasksViewModel.ListAttendance);
		attendanceList.SetBinding(VisualElement.IsVisibleProperty, "IsAttendanceSelected");
		content.Children.Add(attendanceList);

		StackLayout ptrList = BuildSpecificTaskList(MyTasksViewModel.ListPTR);
		ptrList.SetBinding(VisualElement.IsVisibleProperty, "IsPtrSelected");
		content.Children.Add(ptrList);

		StackLayout assessmentList = BuildSpecificTaskList(MyTasksViewModel.ListAssessment);
		assessmentList.SetBinding(VisualElement.IsVisibleProperty, "IsAssessmentSelected");
		content.Children.Add(assessmentList);

		scrollView.Content = content;
		// Clearing first keeps a reload from stacking a second scroll view under the old one.
		ListTasks.Children.Clear();
		ListTasks.Children.Add(scrollView);
		// Ends the busy state that Refresh sets before loading.
		MyTasksViewModel.IsBusy = false;
	}

	/// <summary>
	/// The list's BindingContext is the page view model, so the visibility binding that
	/// LoadTaskList sets on it resolves against that model. A null or empty list gets a single
	/// placeholder label. Otherwise each TC entry adds its courses in ascending Order, one after
	/// another, without merging courses across entries.
	/// </summary>
	private StackLayout BuildSpecificTaskList(List<TCTaskViewModel> listTasksByTC) {
		StackLayout taskList = new StackLayout {
			VerticalOptions = LayoutOptions.FillAndExpand,
			HorizontalOptions = LayoutOptions.FillAndExpand,
			Padding = new Thickness(0),
			Spacing = 0,
			BindingContext = MyTasksViewModel
		};
		if (listTasksByTC == null || listTasksByTC.Count == 0) {
			Label noTaskLabel = new Label {
				HorizontalOptions = LayoutOptions.Center,
				TextColor = (Color)Application.Current.Resources["MediumGray"],
				Text = "No task to confirm and sign.",
				FontSize = 14,
				Margin = new Thickness(0, 26)
			};
			taskList.Children.Add(noTaskLabel);
		} else {
			foreach (TCTaskViewModel tcTask in listTasksByTC) {
				foreach (CourseTaskViewModel course in tcTask.Courses.OrderBy(o => o.Order)) {
					BoxView courseSeparator = new BoxView {
						HeightRequest = 1,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Color = Color.White
					};
					StackLayout courseLayout = new StackLayout {
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Spacing = 0
					};
					courseLayout.Children.Add(GetCourseHeader(course));
					courseLayout.Children.Add(courseSeparator);
					foreach (GroupTaskViewModel group in course.ListGroupTasks.OrderBy(o => o.Order)) {
						// The group layout takes the course as its BindingContext, so its
						// IsVisible follows the course. Collapsing a course hides all its groups
						// while the course header stays shown.
						StackLayout groupLayout = new StackLayout {
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Padding = new Thickness(0),
							Spacing = 0,
							BindingContext = course
						};
						BoxView groupSeparator = new BoxView {
							HeightRequest = 1,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Color = Color.White
						};
						groupLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
						groupLayout.Children.Add(GetGroupHeader(group));
						groupLayout.Children.Add(groupSeparator);
						groupLayout.Children.Add(GetTasks(group));
						courseLayout.Children.Add(groupLayout);
					}
					taskList.Children.Add(courseLayout);
				}
			}
		}
		return taskList;
	}

	/// <summary>
	/// A tap anywhere on the header runs the course's OpenCloseCommand. The open icon binds to
	/// IsNotVisible and the close icon to IsVisible, so the icon reflects the course's expanded
	/// state.
	/// </summary>
	private StackLayout GetCourseHeader(CourseTaskViewModel course) {
		StackLayout header = new StackLayout {
			Orientation = StackOrientation.Horizontal,
			Padding = new Thickness(10),
			HorizontalOptions = LayoutOptions.FillAndExpand,
			BackgroundColor = (Color)Application.Current.Resources["MediumBlue"],
			BindingContext = course
		};
		TapGestureRecognizer openCloseTap = new TapGestureRecognizer();
		openCloseTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenCloseCommand");
		header.GestureRecognizers.Add(openCloseTap);

		Label nameLabel = new Label {
			Text = string.Format("COURSE {0}", course.Name),
			HorizontalOptions = LayoutOptions.StartAndExpand,
			FontSize = 15,
			TextColor = Color.White
		};
		header.Children.Add(nameLabel);

		// The KPI label is added only when KPI has text; otherwise the header holds just the name
		// and the icon.
		if (!string.IsNullOrEmpty(course.KPI)) {
			Label kpiLabel = new Label {
				Text = course.KPI,
				HorizontalTextAlignment = TextAlignment.End,
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.Center,
				FontSize = 15,
				LineBreakMode = LineBreakMode.NoWrap
			};
			header.Children.Add(kpiLabel);
		}

		StackLayout iconLayout = new StackLayout {
			WidthRequest = 25,
			HorizontalOptions = LayoutOptions.End,
			VerticalOptions = LayoutOptions.Center,
			BindingContext = course
		};
		Image openImage = new Image {
			WidthRequest = 20,
			HorizontalOptions = LayoutOptions.End,
			VerticalOptions = LayoutOptions.Center,
			Source = ImageSource.FromFile("open.png")
		};
		openImage.SetBinding(VisualElement.IsVisibleProperty, "IsNotVisible");
		Image closeImage = new Image {
			WidthRequest = 20,
			HorizontalOptions = LayoutOptions.End,
			VerticalOptions = LayoutOptions.Center,
			Source = ImageSource.FromFile("close.png")
		};
		closeImage.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
		iconLayout.Children.Add(openImage);
		iconLayout.Children.Add(closeImage);
		header.Children.Add(iconLayout);
		return header;
	}

	/// <summary>
	/// Builds the header for a group with a title area and a separate icon area. In history mode it
	/// has no check box and no check tap.
	/// </summary>
	private StackLayout GetGroupHeader(GroupTaskViewModel group) {
		StackLayout header = new StackLayout {
			HorizontalOptions = LayoutOptions.FillAndExpand,
			Spacing = 0,
			BackgroundColor = (Color)Application.Current.Resources["LightGray"],
			BindingContext = group,
			Orientation = StackOrientation.Horizontal
		};
		StackLayout titleLayout = new StackLayout {
			Orientation = StackOrientation.Horizontal,
			Padding = new Thickness(10),
			HorizontalOptions = LayoutOptions.FillAndExpand,
			BindingContext = group,
			Spacing = 10
		};

		if (!MyTasksViewModel.IsHistory) {
			// The check tap covers the whole title layout, so tapping the group name also runs
			// CheckCommand. Expand and collapse is on the separate icon layout, so opening a group
			// does not check it.
			TapGestureRecognizer checkTap = new TapGestureRecognizer();
			checkTap.SetBinding(TapGestureRecognizer.CommandProperty, "CheckCommand");
			titleLayout.GestureRecognizers.Add(checkTap);
			AbsoluteLayout checkLayout = new AbsoluteLayout();
			Image uncheckedImage = new Image {
				HeightRequest = 30,
				Margin = new Thickness(0),
				Source = "uncheckedblue.png",
				BindingContext = group
			};
			uncheckedImage.SetBinding(VisualElement.IsVisibleProperty, "IsNotChecked");
			// Both images sit at the same origin in the AbsoluteLayout. Their IsChecked and
			// IsNotChecked bindings decide which one shows, and the unchecked image is added last,
			// so it is drawn on top.
			Image checkedImage = new Image {
				HeightRequest = 30,
				Margin = new Thickness(0),
				Source = "checkedblue.png",
				InputTransparent = true,
				BindingContext = group
			};
			checkedImage.SetBinding(VisualElement.IsVisibleProperty, "IsChecked");
			checkLayout.Children.Add(checkedImage);
			checkLayout.Children.Add(uncheckedImage);
			titleLayout.Children.Add(checkLayout);
		}

		Label nameLabel = new Label {
			HorizontalOptions = LayoutOptions.StartAndExpand,
			TextColor = (Color)Application.Current.Resources["MediumBlue"],
			Text = group.Name,
			FontSize = 15,
			VerticalTextAlignment = TextAlignment.Center
		};
		titleLayout.Children.Add(nameLabel);

		if (!string.IsNullOrEmpty(group.KPI)) {
			Label kpiLabel = new Label {
				Text = group.KPI,
				HorizontalTextAlignment = TextAlignment.End,
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.Center,
				LineBreakMode = LineBreakMode.NoWrap
			};
			titleLayout.Children.Add(kpiLabel);
		}

		StackLayout iconLayout = new StackLayout {
			WidthRequest = 40,
			Padding = new Thickness(10),
			HorizontalOptions = LayoutOptions.End,
			VerticalOptions = LayoutOptions.CenterAndExpand,
			BindingContext = group
		};
		Image openImage = new Image {
			WidthRequest = 20,
			HorizontalOptions = LayoutOptions.End,
			VerticalOptions = LayoutOptions.Center,
			Source = ImageSource.FromFile("openblue.png")
		};
		openImage.SetBinding(VisualElement.IsVisibleProperty, "IsNotVisible");
		Image closeImage = new Image {
			WidthRequest = 20,
			HorizontalOptions = LayoutOptions.End,
			VerticalOptions = LayoutOptions.Center,
			Source = ImageSource.FromFile("closeblue.png")
		};
		closeImage.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
		// This tap sits on iconLayout only, apart from the check tap on titleLayout.
		TapGestureRecognizer openCloseTap = new TapGestureRecognizer();
		openCloseTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenCloseCommand");
		iconLayout.GestureRecognizers.Add(openCloseTap);
		iconLayout.Children.Add(openImage);
		iconLayout.Children.Add(closeImage);

		header.Children.Add(titleLayout);
		header.Children.Add(iconLayout);
		return header;
	}

	/// <summary>
	/// The tasks layout binds IsVisible to the group, so collapsing a group hides only its tasks,
	/// not its header. Tasks are added in ascending Order, and each row binds a CheckCommand tap to
	/// its own task.
	/// </summary>
	private StackLayout GetTasks(GroupTaskViewModel group) {
		StackLayout tasksLayout = new StackLayout {
			HorizontalOptions = LayoutOptions.FillAndExpand,
			Spacing = 0,
			BindingContext = group
		};
		tasksLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");

		foreach (TaskViewModel task in group.ListTasks.OrderBy(o => o.Order)) {
			StackLayout taskLayout = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(45, 8, 8, 8),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 10,
				BindingContext = task
			};
			TapGestureRecognizer checkTap = new TapGestureRecognizer();
			checkTap.SetBinding(TapGestureRecognizer.CommandProperty, "CheckCommand");
			taskLayout.GestureRecognizers.Add(checkTap);

			// The two images overlap in the same way as in the group header. Their visibility
			// binds to the task's IsChecked and IsNotChecked.
			AbsoluteLayout checkLayout = new AbsoluteLayout();
			Image uncheckedImage = new Image {
				HeightRequest = 30,
				Margin = new Thickness(0),
				Source = "uncheckedblue.png",
				BindingContext = task
			};
			uncheckedImage.SetBinding(VisualElement.IsVisibleProperty, "IsNotChecked");
			Image checkedImage = new Image {
				HeightRequest = 30,
				Margin = new Thickness(0),
				Source = "checkedblue.png",
				BindingContext = task
			};
			checkedImage.SetBinding(VisualElement.IsVisibleProperty, "IsChecked");
			checkLayout.Children.Add(checkedImage);
			checkLayout.Children.Add(uncheckedImage);

			StackLayout textLayout = new StackLayout {
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Spacing = 0,
				Padding = new Thickness(0)
			};
			Label nameLabel = new Label {
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TextColor = (Color)Application.Current.Resources["LightBlue"],
				Text = task.Name,
				FontSize = 14,
				Margin = new Thickness(0)
			};
			textLayout.Children.Add(nameLabel);

			// A font size of zero counts as unset, so a value of 0 gives 12 and a value of 16
			// stays 16. The same applies to Description2.
			if (!string.IsNullOrEmpty(task.Description1)) {
				Label description1Label = new Label {
					HorizontalOptions = LayoutOptions.StartAndExpand,
					TextColor = task.Description1Color,
					FontSize = task.Description1FontSize == 0 ? 12 : task.Description1FontSize,
					Text = task.Description1,
					Margin = new Thickness(0)
				};
				textLayout.Children.Add(description1Label);
			}
			if (!string.IsNullOrEmpty(task.Description2)) {
				Label description2Label = new Label {
					HorizontalOptions = LayoutOptions.StartAndExpand,
					TextColor = task.Description2Color,
					FontSize = task.Description2FontSize == 0 ? 12 : task.Description2FontSize,
					Text = task.Description2,
					Margin = new Thickness(0)
				};
				textLayout.Children.Add(description2Label);
			}
			// Each optional line, whether a description, the state or the signed-on text, is added
			// only when its text is non-empty, so rows vary in height.
			if (!string.IsNullOrEmpty(task.State)) {
				Label stateLabel = new Label {
					HorizontalOptions = LayoutOptions.StartAndExpand,
					TextColor = task.StateColor,
					FontSize = 12,
					Text = task.State,
					Margin = new Thickness(0)
				};
				textLayout.Children.Add(stateLabel);
			}
			if (!string.IsNullOrEmpty(task.SignedOn)) {
				Label signedOnLabel = new Label {
					HorizontalOptions = LayoutOptions.StartAndExpand,
					TextColor = (Color)Application.Current.Resources["LightBlue"],
					FontAttributes = FontAttributes.Bold,
					FontSize = 12,
					Text = task.SignedOn,
					Margin = new Thickness(0)
				};
				textLayout.Children.Add(signedOnLabel);
			}

			BoxView separator = new BoxView {
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Color = (Color)Application.Current.Resources["LightGray"]
			};

			// Outside history mode the check box is placed before the text. The left padding of 45
			// applies in both modes.
			if (!MyTasksViewModel.IsHistory) {
				taskLayout.Children.Add(checkLayout);
			}
			taskLayout.Children.Add(textLayout);
			tasksLayout.Children.Add(taskLayout);
			// A separator follows every task row, including the last one in the group.
			tasksLayout.Children.Add(separator);
		}
		return tasksLayout;
	}
}
