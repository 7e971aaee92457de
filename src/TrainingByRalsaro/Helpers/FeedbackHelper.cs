/*
 * Counts the courses in which the user is a trainee, whose end falls inside a configurable
 * feedback window, and that are still flagged as needing feedback. The course list is read as JSON
 * from a file through IFileHelper. The window bounds come from the application Properties and
 * default to 0 and 7 days after the course end. Any failure is sent to analytics, broadcast as an
 * application message and returned as a count of 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TrainingByRalsaro.Helpers
{
    public class FeedbackHelper
    {
        /// <summary>
        /// Gets the number of courses for which the trainee still has to give feedback
        /// </summary>
        /// <returns></returns>
        public static int GetTraineeFeedbackNumber()
        {
            try
            {
                // These are day offsets from a course's To date. With the defaults, a course
                // counts from its end through seven days later.
                int FeedbackStartDayCourse = 0;
                int FeedbackEndDayCourse = 7;

                if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.Courses.ToString()))
                {
                    #region Getting the courses that have been trained 
                    if (App.Current.Properties.ContainsKey(Enums.ApplicationProperties.FeedbackStartDayCourse.ToString()))
                    {
                        // Stored values are parsed as integers, and a non-numeric one throws into
                        // the catch below.
                        FeedbackStartDayCourse = Convert.ToInt32(App.Current.Properties[Enums.ApplicationProperties.FeedbackStartDayCourse.ToString()].ToString());
                    }
                    if (App.Current.Properties.ContainsKey(Enums.ApplicationProperties.FeedbackEndDayCourse.ToString()))
                    {
                        FeedbackEndDayCourse = Convert.ToInt32(App.Current.Properties[Enums.ApplicationProperties.FeedbackEndDayCourse.ToString()].ToString());
                    }

                    var courses = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.Courses.ToString());
                    // The filter below keeps courses where the current local time lies between To
                    // plus the start offset and To plus the end offset, both inclusive. Ordering
                    // by From does not change the count.
                    var CoursesList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ViewModels.CourseViewModel>>(courses).OrderBy(o => o.From).ToList();
                    
                    //we filter the courses 
                    CoursesList = CoursesList.Where(c => (c.Profile == Enums.CourseProfile.Trainee) &&
                                                        (DateTime.Now >= c.To.AddDays(FeedbackStartDayCourse)) &&
                                                        (DateTime.Now <= c.To.AddDays(FeedbackEndDayCourse))).ToList();

                    //we search the number of courses for wich user didn't give feedback 
                    int feedbackToDo = 0;
                    foreach (var course in CoursesList)
                    {
                        // Only a FeedbackToDo equal to true is counted.
                        if (course.FeedbackToDo == true)
                        {
                            feedbackToDo++;
                        }

                    }
                    return feedbackToDo;
                    #endregion 
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                // Errors also return 0, so callers cannot tell a failure from having no feedback
                // pending.
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                MessagingCenter.Send("An error occured while trying to get feedback.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                return 0; 
            }
           
        }
    }
}
