/*
 * Builds the on-screen instructor, trainee and conflict lists of a session detail view. Each
 * method is handed a StackLayout and a SessionViewModel. It empties the layout, sets whether it
 * shows from a session flag or count, and appends one horizontal light-gray row per item. Colours
 * come from keys in the application resource dictionary, so Application.Current and those keys
 * must exist before any method runs.
 */
using System.Linq;
using Xamarin.Forms;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Helpers
{
    public static class SessionDetailBuilder
    {
        /// <summary>
        /// Instructors appear in last-name order, and each row holds a name stack followed by
        /// optional phone and mail icons.
        /// </summary>
        public static void LoadSessionInstructors(StackLayout instructorsStackLayout, SessionViewModel session)
        {
            // Clearing first lets the method be called again on the same layout without adding
            // duplicate rows.
            instructorsStackLayout.Children.Clear();

            // Visibility depends on the InstructorNumber property, not on how many items the loop
            // adds.
            instructorsStackLayout.IsVisible = session.InstructorNumber > 0;

            foreach (InstructorViewModel instructor in session.Instructors.OrderBy(o => o.LastName))
            {
                var itemDetailStackLayout = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = (Color)Application.Current.Resources["LightGray"], Padding = new Thickness(12, 8), Spacing = 1 };
                // The second label shows MissionsStr when IsFlightNoCursus is true and Role
                // otherwise.
                itemDetailStackLayout.Children.Add(new StackLayout() { HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center, Spacing = 1, Children =
                    {
                        new Label
                        {
                            TextColor = (Color)Application.Current.Resources["LightBlue"],
                            FontSize = 16,
                            Text = $"{instructor.FirstName} {instructor.LastName}",
                        },
                        new Label
                        {
                            TextColor = (Color)Application.Current.Resources["MediumGray"],
                            FontSize = 16,
                            Text = session.IsFlightNoCursus
                                ? $"{instructor.MissionsStr}"
                                : $"{instructor.Role}",
                        }
                    }
                });
                if (instructor.HasPhone)
                {
                    // The command path is resolved against the image's BindingContext (the
                    // instructor), so a tap runs that instructor's PhoneCommand.
                    var phoneTapGestureRecognizer = new TapGestureRecognizer();
                    phoneTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "PhoneCommand");
                    itemDetailStackLayout.Children.Add(new Image
                    {
                        HorizontalOptions = LayoutOptions.End,
                        WidthRequest = 35,
                        Margin = new Thickness(5),
                        Source = "phoneblue.png",
                        BindingContext = instructor,
                        GestureRecognizers =
                            {
                                phoneTapGestureRecognizer
                        }
                    });
                }

                // An instructor with both phone and email gets a row of name stack, phone icon,
                // mail icon, in that order, all icons pushed to the end.
                if (instructor.HasEmail)
                {
                    var mailTapGestureRecognizer = new TapGestureRecognizer();
                    // The binding resolves against this image's instructor context, so a tap runs
                    // that instructor's MailCommand.
                    mailTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "MailCommand");
                    itemDetailStackLayout.Children.Add(new Image
                    {
                        HorizontalOptions = LayoutOptions.End,
                        WidthRequest = 35,
                        Margin = new Thickness(5),
                        Source = "mailblue.png",
                        BindingContext = instructor,
                        GestureRecognizers =
                        {
                            mailTapGestureRecognizer
                        }
                    });
                }

                instructorsStackLayout.Children.Add(itemDetailStackLayout);

            }
        }

        /// <summary>
        /// Trainees appear in last-name order; each row has a name stack, then a customer label and
        /// company icon at the end.
        /// </summary>
        public static void LoadSessionTrainees(StackLayout traineesStackLayout, SessionViewModel session)
        {
            traineesStackLayout.Children.Clear();

            // Visibility depends on TraineeNumber rather than on the Trainees list.
            traineesStackLayout.IsVisible = session.TraineeNumber > 0;

            foreach (TraineeViewModel trainee in session.Trainees.OrderBy(o => o.LastName))
            {
                // The row carries the trainee as its BindingContext, and child views without their
                // own context inherit it.
                var itemDetailStackLayout = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = (Color)Application.Current.Resources["LightGray"], Padding = new Thickness(12, 8), Spacing = 1, BindingContext = trainee };
                itemDetailStackLayout.Children.Add(new StackLayout() { HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center, Spacing = 1, Children =
                    {
                        new Label
                        {
                            TextColor = (Color)Application.Current.Resources["LightBlue"],
                            FontSize = 16,
                            Text = $"{trainee.FirstName} {trainee.LastName} {trainee.Crew}",
                        }
                    }
                });

                // Children.Last() is still the name stack added just above, so the role and
                // mission labels stack beneath the name. For a flight with a role, the stack reads
                // name, role, missions.
                if (trainee.HasRole)
                {
                    (itemDetailStackLayout.Children.Last() as StackLayout).Children.Add
                    (
                        new Label
                        {
                            TextColor = (Color)Application.Current.Resources["MediumGray"],
                            FontSize = 16,
                            Text = $"{trainee.Role}",
                        }
                    );
                }
                // This test uses session.IsFlight, not the IsFlightNoCursus flag used for
                // instructors.
                if(session.IsFlight)
                {
                    (itemDetailStackLayout.Children.Last() as StackLayout).Children.Add
                    (
                        new Label
                        {
                            TextColor = (Color)Application.Current.Resources["MediumGray"],
                            FontSize = 16,
                            Text = $"{trainee.MissionsStr}",
                        }
                    );
                }

                // The label keeps a minimum width of 50 and does not wrap, so a long customer name
                // stays on one line.
                itemDetailStackLayout.Children.Add(new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    TextColor = (Color)Application.Current.Resources["MediumBlue"],
                    FontSize = 14,
                    MinimumWidthRequest = 50,
                    Text = trainee.Customer,
                    LineBreakMode = LineBreakMode.NoWrap
                });
                // This icon has no gesture recognizer, so it is only decoration.
                itemDetailStackLayout.Children.Add(new Image
                {
                    HorizontalOptions = LayoutOptions.End,
                    WidthRequest = 28,
                    Source = "companyblue.png"
                });

                traineesStackLayout.Children.Add(itemDetailStackLayout);
            }
        }

        /// <summary>
        /// Each conflict string becomes its own row with a single label.
        /// </summary>
        public static void LoadConflicts(StackLayout conflictStackLayout, SessionViewModel session)
        {
            conflictStackLayout.Children.Clear();

            // Visibility follows the IsConflict flag, independent of how many strings Conflicts
            // holds.
            conflictStackLayout.IsVisible = session.IsConflict;

            foreach(string conflict in session.Conflicts)
            {

                var itemDetailStackLayout = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = (Color)Application.Current.Resources["LightGray"], Padding = new Thickness(12, 8), Spacing = 1, BindingContext = conflict };
                itemDetailStackLayout.Children.Add(
                    new Label
                    {
                        TextColor = (Color)Application.Current.Resources["LightBlue"],
                        FontSize = 16,
                        Text = conflict,
                    }
                );


                // Rows are added in the order Conflicts yields them, with no sorting.
                conflictStackLayout.Children.Add(itemDetailStackLayout);
            }
        }
    }
}
