/*
 * Fetches a trainee's PTR, attendance and assessment tasks from the backend and turns the JSON
 * result into nested view models: training center, then course, then group, then task. It also
 * keeps those view models in a local file. LoadTraineeTasks reads that stored file first, so that
 * FormatPtr, FormatAttendance and FormatAssessment can copy each earlier checked flag onto the
 * matching fresh group or task; it then writes the merged model back. SaveTraineeTasks posts every
 * checked task, removes the accepted ones from the stored file and reloads from the server.
 * LoadTraineeTasksHistory uses the same Format methods with an empty model, so none of its items
 * come back checked, and GetAllTraineeTasks and GetTraineeTasksNumber only read the stored file.
 */
using Android.Content;
using Android.OS;
using ModernHttpClient;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using TrainingByRalsaro.Enums;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Models.TraineeTasks;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;

namespace TrainingByRalsaro.Helpers
{
    public class TraineeTasksHelper
    {
        /// <summary>
        /// Downloads the current to-do list and returns it as a MyTasksViewModel. The three flags
        /// choose which kinds the server is asked for. isFirstTry allows exactly one automatic
        /// retry after a timeout or cancellation; the retry call passes false, so a second timeout
        /// ends in the error message instead of looping.
        /// </summary>
        public static async Task<MyTasksViewModel> LoadTraineeTasks(bool getPtrTask = true, bool getAttendance = true, bool getAssessment = true, bool isFirstTry = true)
        {
            // Returned on every path. Whatever went wrong, the caller gets this model: its lists
            // stay empty, or keep only the items added before an exception was thrown.
            var myTasks = new MyTasksViewModel();

            try
            {

                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    // 300 seconds allows five minutes for the whole request. When HttpClient hits
                    // this timeout it raises TaskCanceledException, which the catch block below
                    // treats as retryable.
                    client.Timeout = TimeSpan.FromSeconds(300);

                    // If no token is stored under the Token property, the header is still added
                    // with an empty string as its value, and the server's reply decides what
                    // happens next.
                    var token = "";
                    if (Application.Current.Properties.ContainsKey(ApplicationProperties.Token.ToString()))
                    {
                        token = Application.Current.Properties[ApplicationProperties.Token.ToString()].ToString();
                    }

                    // Interpolating a C# bool writes "True" or "False", so with the default
                    // arguments the query ends in
                    // getPtrTask=True&getAttendance=True&getAssessment=True.
                    var getUrl = $"{BackendHelper.UrlWebServiceGetTodoList}?getPtrTask={getPtrTask}&getAttendance={getAttendance}&getAssessment={getAssessment}";
                    var myHttpMessage = new HttpRequestMessage(HttpMethod.Get, getUrl);
                    myHttpMessage.Headers.Add(BackendHelper.TokenAuthent, token);
                    HttpResponseMessage response = await client.SendAsync(myHttpMessage);
                    // A non-success HTTP status skips parsing entirely and only shows the generic
                    // error message further down.
                    if (response.IsSuccessStatusCode)
                    {
                        var responseResult = await response.Content.ReadAsStringAsync();
                        // The JSON envelope carries its own ResponseType. An HTTP 200 can
                        // therefore still mean an expired token or an application error, and each
                        // of these is handled in its own branch.
                        var result = JsonConvert.DeserializeObject<MctResponseHttpModel<TraineeTasksResult>>(responseResult);

                        if (result.ResponseType == MctResponseTypeEnum.Success)
                        {
                            //Save task in file

                            var existingTraineeTasks = GetAllTraineeTasks();

                            // existingTraineeTasks, read from the local file just above, is the
                            // previous saved state. Each Format call consults it only to carry
                            // checked flags over; the content itself always comes from the server
                            // result.
                            var traineeTasks = result.Data;

                            // The three loops fill ListPTR, ListAttendance and ListAssessment in
                            // the order the server returned the training centers, with one
                            // TCTaskViewModel per center entry.
                            foreach (var ptr in traineeTasks.Ptr)
                            {
                                var tcTask = FormatPtr(ptr, existingTraineeTasks);

                                myTasks.ListPTR.Add(tcTask);
                            }

                            foreach (var attendance in traineeTasks.Attendance)
                            {
                                var tcTask = FormatAttendance(attendance, existingTraineeTasks);

                                myTasks.ListAttendance.Add(tcTask);
                            }

                            foreach (var assessment in traineeTasks.Assessment)
                            {
                                var tcTask = FormatAssessment(assessment, existingTraineeTasks);

                                myTasks.ListAssessment.Add(tcTask);
                            }

                            // Overwrites the stored file with the merged model. From now on,
                            // GetAllTraineeTasks and GetTraineeTasksNumber read these lists,
                            // including the carried-over checked flags.
                            DependencyService.Get<IFileHelper>().SaveText(ApplicationFiles.TraineeTasks.ToString(), JsonConvert.SerializeObject(myTasks));
                            // Sent only after the file is written, so a subscriber that recounts
                            // through GetTraineeTasksNumber reads the new lists. The payload is an
                            // empty string; only the message key matters.
                            Xamarin.Forms.MessagingCenter.Send<string>("", Enums.MessagingCenterKey.RefreshTasksNumber.ToString());
                        }
                        else if (result.ResponseType == MctResponseTypeEnum.UnauthorizedAccess || result.ResponseType == MctResponseTypeEnum.TokenExpired)
                        {
                            // Logs in again with the stored credentials (null user and password,
                            // flag true). The retry below then reads the refreshed token from the
                            // application properties.
                            LoginResult loginResult = await SubscriptionHelper.Login(null, null, true);
                            // The retry needs both a successful login and at least one
                            // subscription. Otherwise the method returns the empty model without
                            // showing any message. The retry passes no isFirstTry, so it gets a
                            // fresh timeout retry of its own.
                            if (loginResult.IsOk && loginResult.ListSubscriptions.Count > 0)
                            {
                                //API retry with new token
                                myTasks = await LoadTraineeTasks(getPtrTask, getAttendance, getAssessment);
                            }
                        }
                        else
                        {
                            Xamarin.Forms.MessagingCenter.Send<string>("An error occured while trying to get tasks history.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        }

                    }
                    else
                    {
                        // Reached when the HTTP status itself is not a success, for example a 500
                        // from the server.
                        Xamarin.Forms.MessagingCenter.Send<string>("An error occured while trying to get tasks.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    }
                }

            }
            catch (Exception ex)
            {
                // Every exception is reported to analytics first, whether or not it is retried
                // afterwards.
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);

                // Only timeout-type failures are retried. These are the .NET cancellation and
                // timeout exceptions plus the Android socket timeout that the native handler can
                // throw. Other exceptions, such as JSON errors, go straight to the message.
                if (ex is TaskCanceledException || ex is TimeoutException || ex is Java.Net.SocketTimeoutException)
                {
                    if (isFirstTry)
                    {
                        // Waits 0.4 seconds, that is 400 ms, before the single retry.
                        await Task.Delay(TimeSpan.FromSeconds(0.4));

                        // With isFirstTry false, a second timeout does not enter this branch
                        // again. It falls through to the message line, so the user sees one error
                        // after two attempts.
                        var retry = await LoadTraineeTasks(getPtrTask, getAttendance, getAssessment, false);
                        return retry;
                    }
                }

                // Shown both for non-timeout exceptions and for a timeout on the retry attempt.
                Xamarin.Forms.MessagingCenter.Send<string>("An error occured while trying to get tasks.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
            }

            return myTasks;
        }

        /// <summary>
        /// Loads past tasks for one training center code and course id. The result is not saved to
        /// the file and not merged with it, and unlike LoadTraineeTasks there is no retry after a
        /// timeout.
        /// </summary>
        public static async Task<MyTasksViewModel> LoadTraineeTasksHistory(string tcCode, string courseId)
        {
            var myTasks = new MyTasksViewModel();
            // Flags the model as history for its consumers. The Format calls below get the
            // matching behaviour through their own arguments.
            myTasks.IsHistory = true;
            try
            {

                using (var client = new HttpClient(new NativeMessageHandler()))
                {
                    client.Timeout = TimeSpan.FromSeconds(300);

                    var token = "";
                    if (Application.Current.Properties.ContainsKey(ApplicationProperties.Token.ToString()))
                    {
                        token = Application.Current.Properties[ApplicationProperties.Token.ToString()].ToString();
                    }

                    // tcCode and courseId are put into the query exactly as given, with no
                    // escaping, so any reserved URL character in them reaches the server
                    // unchanged.
                    var getUrl = $"{BackendHelper.UrlWebServiceGetTraineeTasksHistory}?tcCode={tcCode}&courseId={courseId}";
                    var myHttpMessage = new HttpRequestMessage(HttpMethod.Get, getUrl);
                    myHttpMessage.Headers.Add(BackendHelper.TokenAuthent, token);
                    HttpResponseMessage response = await client.SendAsync(myHttpMessage);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseResult = await response.Content.ReadAsStringAsync();
                        var result = JsonConvert.DeserializeObject<MctResponseHttpModel<TraineeTasksResult>>(responseResult);

                        if (result.ResponseType == MctResponseTypeEnum.Success)
                        {
                            var traineeTasksHistory = result.Data;

                            foreach (var ptr in traineeTasksHistory.Ptr)
                            {
                                // A fresh empty model is passed as the saved state, so no ATA
                                // group or task can be found there and every history item starts
                                // unchecked.
                                var tcTask = FormatPtr(ptr, new MyTasksViewModel());

                                myTasks.ListPTR.Add(tcTask);
                            }

                            foreach (var attendance in traineeTasksHistory.Attendance)
                            {
                                var tcTask = FormatAttendance(attendance, new MyTasksViewModel());

                                myTasks.ListAttendance.Add(tcTask);
                            }

                            foreach (var assessment in traineeTasksHistory.Assessment)
                            {
                                // isHistory true makes FormatAssessment keep tasks with repeated
                                // ids and fill in the signed-on or remedial date text.
                                var tcTask = FormatAssessment(assessment, new MyTasksViewModel(), true);

                                myTasks.ListAssessment.Add(tcTask);
                            }
                        }
                        else if (result.ResponseType == MctResponseTypeEnum.UnauthorizedAccess || result.ResponseType == MctResponseTypeEnum.TokenExpired)
                        {
                            LoginResult loginResult = await SubscriptionHelper.Login(null, null, true);
                            // Unlike LoadTraineeTasks, the retry here depends only on a successful
                            // login, not on the subscription count.
                            if (loginResult.IsOk)
                            {
                                //API retry with new token
                                myTasks = await LoadTraineeTasksHistory(tcCode, courseId);
                            }
                        }
                        else
                        {
                            Xamarin.Forms.MessagingCenter.Send<string>("An error occured while trying to get tasks history.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        }

                    }
                    else
                    {
                        Xamarin.Forms.MessagingCenter.Send<string>("An error occured while trying to get tasks history.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    }
                }

            }
            catch (Exception ex)
            {
                // Every exception, including a timeout, ends here with one analytics report and
                // one message. The model returned below keeps whatever was added before the
                // failure.
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                Xamarin.Forms.MessagingCenter.Send<string>("An error occured while trying to get tasks history.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
            }

            return myTasks;
        }

        /// <summary>
        /// Builds the PTR view for one training center. Each course becomes a CourseTaskViewModel,
        /// and its phases are flattened so that every ATA of every phase becomes one
        /// GroupTaskViewModel in the course. Tasks keep their server order value. Checked flags are
        /// looked up in existingTraineeTasks.ListPTR by center code, then course id, then group
        /// name, then task id.
        /// </summary>
        static TCTaskViewModel FormatPtr(PtrResultHttpModel ptr, MyTasksViewModel existingTraineeTasks)
        {
            var tcTask = new TCTaskViewModel { Code = ptr.TC };
            foreach (var course in ptr.Courses)
            {
                var courseTask = new CourseTaskViewModel { Id = course.Id, SeatId = course.SeatId, Name = course.Code };

                foreach (var phase in course.Phases)
                {
                    foreach (var ata in phase.Atas)
                    {
                        // The display name "Code - Name" doubles as the matching key against the
                        // stored file. If the server renames an ATA, its stored checked state is
                        // no longer found.
                        var ataTask = new GroupTaskViewModel { Name = $"{ata.Code} - {ata.Name}", Order = ata.AtaOrder };

                        //Check if ata is checked
                        GroupTaskViewModel existingGroupTasks = null;

                        // This lookup runs again for every ATA, even though it depends only on the
                        // center code. When two centers share a code, only the first stored one is
                        // consulted.
                        var existingPtr = existingTraineeTasks.ListPTR.FirstOrDefault(tc => tc.Code == ptr.TC);
                        if (existingPtr != null)
                        {
                            var existingCourse = existingPtr.Courses.FirstOrDefault(c => c.Id == course.Id);
                            if (existingCourse != null)
                            {
                                // The first stored group with the same composed name wins. Two
                                // ATAs in one course with an identical code and name would both
                                // take that group's state.
                                existingGroupTasks = existingCourse.ListGroupTasks.FirstOrDefault(g => g.Name == $"{ata.Code} - {ata.Name}");
                                if (existingGroupTasks != null && existingGroupTasks.IsChecked)
                                {
                                    ataTask.IsChecked = true;
                                }
                            }
                        }

                        foreach (var task in ata.Tasks)
                        {
                            // ParentGroup links each task back to its ATA group. The task's Name
                            // is its Reference, and the Subject goes into Description1.
                            var taskViewModel = new TaskViewModel { Id = task.Id, Order = task.TaskOrder, Name = task.Reference, Description1 = task.Subject, SeatId = task.SeatId, ParentGroup = ataTask };
                            if (!string.IsNullOrEmpty(task.SignedOnStr))
                            {
                                // The server text must match "yyyy-MM-ddTHH:mm:ss" exactly, or
                                // ParseExact throws. That exception leaves the Format method, and
                                // in LoadTraineeTasks it reaches the catch block as a
                                // non-retryable error. The output reads as day, three-letter month
                                // name, four-digit year, then hours and minutes.
                                var signedOnDate = DateTime.ParseExact(task.SignedOnStr, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture).ToString("dd-MMM-yyyy HH:mm");
                                taskViewModel.SignedOn = $"Signed on : {signedOnDate}";
                            }

                            // Stays null when the center, the course or the group was not stored.
                            // In that case, tasks start unchecked even if the group itself was
                            // checked.
                            if (existingGroupTasks != null)
                            {
                                var exisingTask = existingGroupTasks.ListTasks.FirstOrDefault(t => t.Id == task.Id);
                                if (exisingTask != null && exisingTask.IsChecked)
                                {
                                    taskViewModel.IsChecked = true;
                                }
                            }

                            ataTask.ListTasks.Add(taskViewModel);
                        }

                        courseTask.ListGroupTasks.Add(ataTask);
                    }
                }

                tcTask.Courses.Add(courseTask);
            }



            return tcTask;
        }

        /// <summary>
        /// Same four-level build as FormatPtr, but for assessments. Groups are named by ATA name
        /// alone. Each task's state code is translated through the center's States table, and with
        /// isHistory false a task id already present in the same group is added only once.
        /// </summary>
        static TCTaskViewModel FormatAssessment(AssessmentResultHttpModel assessment, MyTasksViewModel existingTraineeTasks, bool isHistory = false)
        {
            var tcTask = new TCTaskViewModel { Code = assessment.TC };
            foreach (var course in assessment.Courses)
            {
                var courseTask = new CourseTaskViewModel { Id = course.Id, SeatId = course.SeatId, Name = course.Code };

                foreach (var phase in course.Phases)
                {
                    foreach (var ata in phase.Atas)
                    {
                        var ataTask = new GroupTaskViewModel { Name = ata.Name, Order = ata.AtaOrder };

                        //Check if ata is checked
                        GroupTaskViewModel existingGroupTasks = null;

                        // Looks in ListAssessment, so the checked flags of assessments and PTR
                        // tasks never mix, even for the same center code.
                        var existingPtr = existingTraineeTasks.ListAssessment.FirstOrDefault(tc => tc.Code == assessment.TC);
                        if (existingPtr != null)
                        {
                            var existingCourse = existingPtr.Courses.FirstOrDefault(c => c.Id == course.Id);
                            if (existingCourse != null)
                            {
                                existingGroupTasks = existingCourse.ListGroupTasks.FirstOrDefault(g => g.Name == ata.Name);
                                if (existingGroupTasks != null && existingGroupTasks.IsChecked)
                                {
                                    ataTask.IsChecked = true;
                                }
                            }
                        }



                        foreach (var task in ata.Tasks)
                        {
                            // The duplicate check covers only the current ATA group. The same task
                            // id under another ATA or course is still added. In history mode every
                            // row is kept, for example a primary and a remedial entry with one id.
                            if (!ataTask.ListTasks.Any(o => o.Id == task.Id) || isHistory)
                            {
                                string state = string.Empty;
                                // Maps the task's state code to its display name through the
                                // center's States table. An unknown code leaves State as an empty
                                // string.
                                var existingState = assessment.States.FirstOrDefault(o => o.Code == task.State);
                                if (state != null && existingState != null)
                                {
                                    state = existingState.Name;
                                }

                                // IsPrimary is the negation of IsRemedial. SaveTraineeTasks turns
                                // it back into IsRemedial when posting, so the flag makes the
                                // round trip unchanged.
                                var taskViewModel = new TaskViewModel { Id = task.Id, Order = task.TaskOrder, Name = task.Subject, State = state, IsOk = task.IsOk, SeatId = task.SeatId, IsPrimary = !task.IsRemedial, ParentGroup = ataTask };
                                if (!string.IsNullOrEmpty(task.SignedOnStr) && isHistory)
                                {
                                    var signedOnDate = DateTime.ParseExact(task.SignedOnStr, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture).ToString("dd-MMM-yyyy HH:mm");
                                    taskViewModel.SignedOn = $"Signed on : {signedOnDate}";
                                }

                                // Both branches write SignedOn. When both dates are present, the
                                // remedial date, which is written second, is the one shown.
                                if (!string.IsNullOrEmpty(task.RemedialOnStr) && isHistory)
                                {
                                    var remedialOn = DateTime.ParseExact(task.RemedialOnStr, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture).ToString("dd-MMM-yyyy HH:mm");
                                    taskViewModel.SignedOn = $"Signed on : {remedialOn}";
                                }

                                if (existingGroupTasks != null)
                                {
                                    var exisingTask = existingGroupTasks.ListTasks.FirstOrDefault(t => t.Id == task.Id);
                                    if (exisingTask != null && exisingTask.IsChecked)
                                    {
                                        taskViewModel.IsChecked = true;
                                    }
                                }

                                ataTask.ListTasks.Add(taskViewModel);
                            }
                        }

                        courseTask.ListGroupTasks.Add(ataTask);
                    }
                }

                tcTask.Courses.Add(courseTask);
            }



            return tcTask;
        }

        /// <summary>
        /// Builds the attendance view for one training center. Each course gets a single group
        /// named "Attendance" with one task per day, ordered by date. Days with any missing or
        /// recovery hours get the KO colour and two description lines; all other days show one
        /// "Attendance OK" line in the OK colour.
        /// </summary>
        static TCTaskViewModel FormatAttendance(AttendanceResultHttpModel attendance, MyTasksViewModel existingTraineeTasks)
        {
            var tcTask = new TCTaskViewModel { Code = attendance.TC };
            foreach (var course in attendance.Courses)
            {
                // KPI is shown as a percentage string, so a Kpi of 85 becomes "85%".
                var courseTask = new CourseTaskViewModel { Id = course.Id, SeatId = course.SeatId, Name = course.Code, KPI = $"{course.Kpi}%" };

                var groupTask = new GroupTaskViewModel { Name = "Attendance" };

                GroupTaskViewModel existingGroupTasks = null;
                var existingAttendance = existingTraineeTasks.ListAttendance.FirstOrDefault(tc => tc.Code == attendance.TC);
                if (existingAttendance != null)
                {
                    var existingCourse = existingAttendance.Courses.FirstOrDefault(c => c.Id == course.Id);
                    if (existingCourse != null)
                    {
                        // Takes the course's first stored group without comparing names, since
                        // each attendance course has only the one "Attendance" group built below.
                        existingGroupTasks = existingCourse.ListGroupTasks.FirstOrDefault();
                        if (existingGroupTasks != null)
                        {
                            if (existingGroupTasks.IsChecked)
                            {
                                groupTask.IsChecked = true;
                            }
                        }

                    }
                }

                // Order is a running index rather than a server value: days sorted by Day get 0,
                // 1, 2 and so on, and the counter starts again at 0 for each course.
                var order = 0;
                foreach (var day in course.Days.OrderBy(o => o.Day))
                {
                    var description1 = "";
                    var description2 = "";
                    Color color1;
                    Color color2;
                    int fontSize1;
                    int fontSize2;

                    // Any nonzero value counts, including a negative one. A day with 2 missing
                    // theory hours and nothing else still shows both lines, with the recovery line
                    // at 0h for theory and 0h for practical.
                    if (day.MissingHoursPract != 0 || day.MissingHoursTheo != 0 || day.RecoveryPract != 0 || day.RecoveryTheo != 0)
                    {
                        description1 = $"Missing  : Theory {day.MissingHoursTheo}h - Practical {day.MissingHoursPract}h";
                        description2 = $"Recovery : Theory {day.RecoveryTheo}h - Practical {day.RecoveryPract}h";
                        // StatusKOColor and StatusOKColor must exist in the application's
                        // resources as Color values, or the lookup or the cast throws.
                        color1 = (Color)Xamarin.Forms.Application.Current.Resources["StatusKOColor"];
                        color2 = (Color)Xamarin.Forms.Application.Current.Resources["StatusKOColor"];
                        fontSize1 = 12;
                        fontSize2 = 12;
                    }
                    else
                    {
                        description1 = $"Attendance OK";
                        description2 = "";
                        color1 = (Color)Xamarin.Forms.Application.Current.Resources["StatusOKColor"];
                        color2 = (Color)Xamarin.Forms.Application.Current.Resources["StatusOKColor"];
                        // The OK line uses 14 instead of 12, and its second description is empty.
                        fontSize1 = 14;
                        fontSize2 = 12;
                    }


                    // The day's date becomes the task name in day, month name, year form. DayStr
                    // must match "yyyy-MM-ddTHH:mm:ss" exactly, or ParseExact throws. SeatId comes
                    // from the course, not from the day.
                    var taskViewModel = new TaskViewModel { Id = day.Id, Order = order, Name = DateTime.ParseExact(day.DayStr, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture).ToString("dd-MMM-yyyy"), Description1 = description1, Description2 = description2, Description1Color = color1, Description2Color = color2, Description1FontSize = fontSize1, Description2FontSize = fontSize2, SeatId = course.SeatId, ParentGroup = groupTask };

                    if (!string.IsNullOrEmpty(day.SignedOnStr))
                    {
                        var signedOnDate = DateTime.ParseExact(day.SignedOnStr, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture).ToString("dd-MMM-yyyy HH:mm");
                        taskViewModel.SignedOn = $"Signed on : {signedOnDate}";
                    }

                    if (existingGroupTasks != null)
                    {
                        var exisingTask = existingGroupTasks.ListTasks.FirstOrDefault(t => t.Id == day.Id);
                        if (exisingTask != null && exisingTask.IsChecked)
                        {
                            taskViewModel.IsChecked = true;
                        }
                    }

                    order = order + 1;
                    groupTask.ListTasks.Add(taskViewModel);
                }

                courseTask.ListGroupTasks.Add(groupTask);

                tcTask.Courses.Add(courseTask);
            }



            return tcTask;
        }

        /// <summary>
        /// Posts every checked task of the three lists, then removes the tasks the server accepted
        /// from the stored file and reloads. Nothing here catches exceptions, so network or JSON
        /// failures propagate to the awaiting caller. selectedMyTasksType is copied onto the
        /// reloaded model, so the caller can tell which task type to show.
        /// </summary>
        public static async Task SaveTraineeTasks(List<TCTaskViewModel> listAttendance, List<TCTaskViewModel> listPTR, List<TCTaskViewModel> listAssessment, MyTasksTypeEnum selectedMyTasksType = MyTasksTypeEnum.Attendance)
        {
            //Format request
            var request = new ToDoListRequestHttpModel();

            foreach (var tcPTR in listPTR)
            {
                var listResTC = request.ToDoListTrainingCenter.FirstOrDefault(o => o.TrainingCenterCode == tcPTR.Code);
                if (listResTC == null)
                {
                    listResTC = new ToDoListTrainingCenterWrite { TrainingCenterCode = tcPTR.Code };
                    request.ToDoListTrainingCenter.Add(listResTC);
                }
                foreach (var course in tcPTR.Courses)
                {
                    foreach (var ata in course.ListGroupTasks)
                    {

                        //Get only validated tasks
                        foreach (var selectedTask in ata.ListTasks.Where(o => o.IsChecked))
                        {
                            // A center with no checked tasks is still added, just with empty value
                            // lists.
                            listResTC.PtrTaskValue.Add(new PtrTaskValueWrite { PtrTaskValueId = selectedTask.Id, SeatId = selectedTask.SeatId });
                        }
                    }
                }
            }

            foreach (var tcAttendance in listAttendance)
            {
                var listResTC = request.ToDoListTrainingCenter.FirstOrDefault(o => o.TrainingCenterCode == tcAttendance.Code);
                if (listResTC == null)
                {
                    listResTC = new ToDoListTrainingCenterWrite { TrainingCenterCode = tcAttendance.Code };
                    request.ToDoListTrainingCenter.Add(listResTC);
                }
                foreach (var course in tcAttendance.Courses)
                {
                    foreach (var ata in course.ListGroupTasks)
                    {

                        //Get only validated tasks
                        foreach (var selectedTask in ata.ListTasks.Where(o => o.IsChecked))
                        {
                            listResTC.AttendanceValue.Add(new AttendanceTaskValueWrite { AttendanceValueId = selectedTask.Id, SeatId = selectedTask.SeatId });
                        }
                    }
                }
            }

            foreach (var tcAssessment in listAssessment)
            {
                var listResTC = request.ToDoListTrainingCenter.FirstOrDefault(o => o.TrainingCenterCode == tcAssessment.Code);
                if (listResTC == null)
                {
                    listResTC = new ToDoListTrainingCenterWrite { TrainingCenterCode = tcAssessment.Code };
                    request.ToDoListTrainingCenter.Add(listResTC);
                }
                foreach (var course in tcAssessment.Courses)
                {
                    foreach (var ata in course.ListGroupTasks)
                    {
                        //Get only validated tasks
                        foreach (var selectedTask in ata.ListTasks.Where(o => o.IsChecked))
                        {
                            // IsRemedial is rebuilt from IsPrimary, which FormatAssessment set
                            // from the server's IsRemedial.
                            listResTC.AssessmentTaskValue.Add(new AssessmentTaskValueWrite { AssessmentTaskValueId = selectedTask.Id, SeatId = selectedTask.SeatId, IsRemedial = !selectedTask.IsPrimary });
                        }
                    }
                }
            }

            using (var client = new HttpClient(new NativeMessageHandler()))
            {
                client.Timeout = TimeSpan.FromSeconds(300);

                var token = "";
                if (Application.Current.Properties.ContainsKey(ApplicationProperties.Token.ToString()))
                {
                    token = Application.Current.Properties[ApplicationProperties.Token.ToString()].ToString();
                }

                var myHttpMessage = new HttpRequestMessage(HttpMethod.Post, BackendHelper.UrlWebServiceUpdateTodoList);
                myHttpMessage.Headers.Add(BackendHelper.TokenAuthent, token);
                var body = JsonConvert.SerializeObject(new MctRequestHttpModel<ToDoListRequestHttpModel>(request));
                // The body is sent as UTF-8 with the media type "text/json".
                myHttpMessage.Content = new StringContent(body, Encoding.UTF8, "text/json");
                HttpResponseMessage response = await client.SendAsync(myHttpMessage);
                if (response.IsSuccessStatusCode)
                {
                    var responseResult = await response.Content.ReadAsStringAsync();
                    if (responseResult != null)
                    {
                        var result = JsonConvert.DeserializeObject<MctResponseHttpModel<List<UpdateToDoListResultHttp>>>(responseResult);

                        if (result.ResponseType == MctResponseTypeEnum.Success)
                        {
                            // Reads the stored file again instead of using the lists passed in.
                            // The server's Success ids are applied to that copy, and the copy is
                            // written back.
                            var existingTraineeTasks = GetAllTraineeTasks();

                            foreach (var listResTC in result.Data)
                            {
                                //Remove validated tasks before sending again the whole request
                                if (listResTC.ResultPtr != null)
                                {
                                    // Looked up by the center code the server echoes back, in the
                                    // matching stored list.
                                    var existingTraineeTask = existingTraineeTasks.ListPTR.FirstOrDefault(o => o.Code == listResTC.TrainingCenterCode);
                                    existingTraineeTask.Courses.ForEach(c =>
                                    {
                                        c.ListGroupTasks.ForEach(g =>
                                        {
                                            // Success holds ids as strings, so each task id is
                                            // turned into its string form to compare; an Id of 42
                                            // is removed when Success contains "42".
                                            g.ListTasks.RemoveAll(t => listResTC.ResultPtr.Success.Contains(t.Id.ToString()));
                                        });
                                    });

                                    existingTraineeTask.Courses.ForEach(c =>
                                    {
                                        // Pruning must come after the task removal above: a group
                                        // that has lost all its tasks, for example one whose only
                                        // task 42 was accepted, has Count 0 only now. Courses are
                                        // pruned last, after their emptied groups are gone.
                                        c.ListGroupTasks.RemoveAll(g => g.ListTasks.Count == 0);
                                    });

                                    existingTraineeTask.Courses.RemoveAll(g => g.ListGroupTasks.Count == 0);

                                }

                                if (listResTC.ResultAttendance != null)
                                {
                                    var existingTraineeTask = existingTraineeTasks.ListAttendance.FirstOrDefault(o => o.Code == listResTC.TrainingCenterCode);
                                    existingTraineeTask.Courses.ForEach(c =>
                                    {
                                        c.ListGroupTasks.ForEach(g =>
                                        {
                                            g.ListTasks.RemoveAll(t => listResTC.ResultAttendance.Success.Contains(t.Id.ToString()));
                                        });
                                    });

                                    existingTraineeTask.Courses.ForEach(c =>
                                    {
                                        c.ListGroupTasks.RemoveAll(g => g.ListTasks.Count == 0);
                                    });

                                    existingTraineeTask.Courses.RemoveAll(g => g.ListGroupTasks.Count == 0);

                                }

                                if (listResTC.ResultAssessment != null)
                                {
                                    var existingTraineeTask = existingTraineeTasks.ListAssessment.FirstOrDefault(o => o.Code == listResTC.TrainingCenterCode);
                                    existingTraineeTask.Courses.ForEach(c =>
                                    {
                                        c.ListGroupTasks.ForEach(g =>
                                        {
                                            g.ListTasks.RemoveAll(t => listResTC.ResultAssessment.Success.Contains(t.Id.ToString()));
                                        });
                                    });

                                    existingTraineeTask.Courses.ForEach(c =>
                                    {
                                        c.ListGroupTasks.RemoveAll(g => g.ListTasks.Count == 0);
                                    });

                                    existingTraineeTask.Courses.RemoveAll(g => g.ListGroupTasks.Count == 0);

                                }
                            };

                            // Writes the pruned lists back before reloading. LoadTraineeTasks then
                            // rebuilds its saved state from this file and still finds the checked
                            // flags of tasks the server did not accept.
                            DependencyService.Get<IFileHelper>().SaveText(ApplicationFiles.TraineeTasks.ToString(), JsonConvert.SerializeObject(existingTraineeTasks));

                            // A full reload with all three kinds. It also rewrites the file and
                            // sends the task-count refresh message before the loaded message is
                            // sent below.
                            var traineeTasksResult = await LoadTraineeTasks();
                            traineeTasksResult.SelectedMyTasksType = selectedMyTasksType;
                            Xamarin.Forms.MessagingCenter.Send<MyTasksViewModel>(traineeTasksResult, Enums.MessagingCenterKey.MyTasksLoaded.ToString());
                        }
                        else if (result.ResponseType == MctResponseTypeEnum.UnauthorizedAccess || result.ResponseType == MctResponseTypeEnum.TokenExpired)
                        {
                            //Relogin
                            LoginResult loginResult = await SubscriptionHelper.Login(null, null, true);
                            if (loginResult.IsOk)
                            {
                                // Sends the same lists again after logging back in. The retried
                                // call rebuilds the request from the unchanged checked flags.
                                await SaveTraineeTasks(listAttendance, listPTR, listAssessment, selectedMyTasksType);
                            }
                        }
                        else
                        {
                            Xamarin.Forms.MessagingCenter.Send<string>("An error occured while trying to save tasks. Please try later.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        }
                    }
                    else
                    {
                        Xamarin.Forms.MessagingCenter.Send<string>("An error occured while trying to save tasks. Please try later.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    }


                }
                else
                {
                    Xamarin.Forms.MessagingCenter.Send<string>("An error occured while trying to save tasks. Please try later.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                }
            }
        }

        /// <summary>
        /// Returns the stored model, or a new empty one when the file does not exist. Its lists are
        /// the ones LoadTraineeTasks or SaveTraineeTasks last wrote.
        /// </summary>
        public static MyTasksViewModel GetAllTraineeTasks()
        {
            if (DependencyService.Get<IFileHelper>().Exists(ApplicationFiles.TraineeTasks.ToString()))
            {
                var traineeTasksStr = DependencyService.Get<IFileHelper>().LoadText(ApplicationFiles.TraineeTasks.ToString());
                var traineeTasks = JsonConvert.DeserializeObject<MyTasksViewModel>(traineeTasksStr);
                return traineeTasks;
            }
            else
            {
                return new MyTasksViewModel();
            }
        }

        /// <summary>
        /// Counts stored tasks without any network call, returning 0 when the file is missing or
        /// deserializes to null.
        /// </summary>
        public static int GetTraineeTasksNumber()
        {
            if (DependencyService.Get<IFileHelper>().Exists(ApplicationFiles.TraineeTasks.ToString()))
            {
                var traineeTasksStr = DependencyService.Get<IFileHelper>().LoadText(ApplicationFiles.TraineeTasks.ToString());
                var traineeTasks = JsonConvert.DeserializeObject<MyTasksViewModel>(traineeTasksStr);
                if (traineeTasks != null)
                {
                    // The counts are read only after CalculateGlobalNbTasks has run on the loaded
                    // model. The result is their sum, so 2 assessments, 3 attendance and 4 PTR
                    // give 9.
                    traineeTasks.CalculateGlobalNbTasks();
                    return traineeTasks.NbAssessment + traineeTasks.NbAttendance + traineeTasks.NbPTR;
                }
            }

            return 0;
        }
    }
}
