using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TrainingByRalsaro.Communication;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.Models.AbInitio;
using TrainingByRalsaro.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using TrainingByRalsaro.Services;

namespace TrainingByRalsaro.Helpers
{
    /// <summary>
    /// Every member is static and works on the same local files, so a write made from one page is
    /// what the next read from any other page sees.
    /// </summary>
    public class AbInitioHelper
    {
        /// <summary>
        /// Returns the stored flights merged with fresh server data for every session that has a
        /// flight hour record. Flights edited offline and not yet accepted by the server take the
        /// place of the server copy. An empty model comes back, and nothing is written, when the
        /// device has no active subscription or the session list is null or empty.
        /// </summary>
        public static async Task<FlightHttpModel> LoadFlights(List<SessionViewModel> sessions)
        {
            FlightHttpModel flightLocalData = new FlightHttpModel();
            try
            {
                if (!SubscriptionHelper.DeviceHasActiveSubscriptions() || sessions == null || sessions.Count == 0)
                {
                    return flightLocalData;
                }

                // Starting from the stored model keeps flights of centers that are not requested
                // in this call. A file holding the JSON literal null makes GetFlightLocalData
                // return null, and the empty model is kept instead.
                FlightHttpModel localData = GetFlightLocalData();
                if (localData != null)
                {
                    flightLocalData = localData;
                }

                // Only sessions flagged HasFlightHourRecord are requested, and grouping by TcCode
                // means one request per training center.
                var sessionsWithFhr = sessions.Where(s => s.HasFlightHourRecord);
                var sessionsByTcCode = sessionsWithFhr.GroupBy(o => o.TcCode);
                foreach (var group in sessionsByTcCode)
                {
                    string tcCode = group.Key;
                    // FirstOrDefault returns null when no subscription has this center code, and
                    // the null-conditional with ?? turns that into 0, which skips the whole group
                    // without sending a request.
                    int instructorId = SubscriptionHelper.GetAllSubscriptions().FirstOrDefault(s => s.TC == tcCode)?.SubscriberId ?? 0;
                    if (instructorId != 0)
                    {
                        // All session ids of the group go in one request; for example, sessions
                        // 101 and 102 of the same center are fetched together.
                        GetFlightRequestHttpModel request = new GetFlightRequestHttpModel
                        {
                            TrainingCenterCode = tcCode,
                            InstructorId = instructorId,
                            ListOfSessionId = group.Select(o => o.SessionId).ToList()
                        };
                        string json = JsonConvert.SerializeObject(request);
                        var response = await RequestHelper.PostAsync(BackendHelper.UrlWebServiceGetFlightHourRecord, json);
                        // A non-success HTTP status is not reported: this group adds nothing and
                        // the loop moves on to the next center.
                        if (response.IsSuccessStatusCode)
                        {
                            string content = await response.Content.ReadAsStringAsync();
                            MctApiResponse<FlightHttpModel, int> result = new MctApiResponse<FlightHttpModel, int>();
                            // A deserialization error is rethrown with the same message and ends
                            // in the outer catch, which reports it and stops the whole load.
                            try
                            {
                                result = JsonConvert.DeserializeObject<MctApiResponse<FlightHttpModel, int>>(content);
                            }
                            catch (Exception deserializeEx)
                            {
                                throw new Exception(deserializeEx.Message, deserializeEx);
                            }

                            // Response type 0 carries data to merge and type 2 is answered by
                            // logging in again. Any other type matches no case, so the group adds
                            // nothing.
                            switch (result.ResponseType)
                            {
                                case 0:
                                    try
                                    {
                                        FlightHttpModel data = result.Data;
                                        List<Flight> localFlights = flightLocalData.Sessions;
                                        List<Flight> remoteFlights = data.Sessions;
                                        // The merge only runs when something is stored locally;
                                        // with an empty store the server data is used unchanged.
                                        if (localFlights != null && localFlights.Count > 0)
                                        {
                                            foreach (Flight localFlight in localFlights)
                                            {
                                                Flight remoteFlight = new Flight();
                                                // A local flight takes the place of the server copy
                                                // only while its block off, block on or record
                                                // status is still SavedLocally, meaning the server
                                                // has not accepted that change yet. Flights already
                                                // saved in the database give way to the server data.
                                                if (localFlight.BlockOffSaveStatus == (int)Constants.FlightSaveStatus.SavedLocally || localFlight.BlockOnSaveStatus == (int)Constants.FlightSaveStatus.SavedLocally || localFlight.FlightHourRecordSaveStatus == (int)Constants.FlightSaveStatus.SavedLocally)
                                                {
                                                    // Real flights are matched on FlightId, taking the
                                                    // lowest SessionId when several sessions share the
                                                    // flight; simulator sessions are matched on
                                                    // SessionId. For example, local flight 7 with server
                                                    // entries for sessions 12 and 10 replaces the entry
                                                    // for session 10.
                                                    if (localFlight.IsFlight)
                                                    {
                                                        remoteFlight = remoteFlights.Where(o => o.FlightId == localFlight.FlightId).OrderBy(o => o.SessionId).FirstOrDefault();
                                                    }
                                                    else
                                                    {
                                                        remoteFlight = remoteFlights.FirstOrDefault(o => o.SessionId == localFlight.SessionId);
                                                    }

                                                    // The local flight is put in only when a server
                                                    // counterpart was found, and it goes to the end of
                                                    // the list. A locally edited flight that the server
                                                    // did not return is not added to the server list
                                                    // here.
                                                    if (remoteFlight != null)
                                                    {
                                                        remoteFlights.Remove(remoteFlight);
                                                        remoteFlights.Add(localFlight);
                                                    }
                                                }
                                            }
                                            // remoteFlights points to the same list object as
                                            // data.Sessions, so the swaps above have already
                                            // changed data.Sessions.
                                            data.Sessions = remoteFlights;
                                        }
                                        // Merges the server data into the loaded local model with
                                        // the row-version flag set to true. How entries are
                                        // matched or replaced is up to FlightHttpModel.AddData.
                                        flightLocalData.AddData(data, true);
                                    }
                                    catch (Exception dataEx)
                                    {
                                        throw new Exception(dataEx.Message, dataEx);
                                    }
                                    break;
                                case 2:
                                    try
                                    {
                                        // Login is called with null, null and true. On success,
                                        // LoadFlights restarts from the beginning for all sessions
                                        // and its result is returned, so work done for earlier
                                        // groups in this call is dropped. If the login fails or
                                        // returns null, this group is skipped and the loop goes
                                        // on.
                                        LoginResult loginResult = await SubscriptionHelper.Login(null, null, true);
                                        if (loginResult != null && loginResult.IsOk)
                                        {
                                            return await LoadFlights(sessions);
                                        }
                                    }
                                    catch (Exception loginEx)
                                    {
                                        throw new Exception(loginEx.Message, loginEx);
                                    }
                                    break;
                            }
                        }
                    }
                }
                // Runs after all groups: flights with at least one record are marked validated,
                // then the whole model is merged into the Flights file. A non-success status for
                // one center does not stop the others from being saved.
                SetFhrValidation(flightLocalData);
                SaveFlightLocal(flightLocalData, true);
            }
            catch (Exception ex)
            {
                // Any exception, including the rewrapped inner ones, is reported to analytics and
                // thrown again wrapped, so callers must handle it. The save step above is skipped
                // when the failure happens before it.
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                throw new Exception(ex.Message, ex);
            }
            return flightLocalData;
        }

        /// <summary>
        /// Sets Validate to true on each flight that has at least one flight hour record. It never
        /// sets the flag back to false, so a flight with no records keeps whatever value it had. A
        /// null model or an empty session list does nothing.
        /// </summary>
        public static void SetFhrValidation(FlightHttpModel flightHttpModel)
        {
            if (flightHttpModel != null)
            {
                List<Flight> flights = flightHttpModel.Sessions;
                if (flights != null && flights.Count > 0)
                {
                    foreach (Flight flight in flights)
                    {
                        List<FlightHourRecord> fhrs = flight.FlightHourRecord;
                        if (fhrs != null && fhrs.Count > 0)
                        {
                            flight.Validate = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the content of the Flights file. When the file does not exist, it returns an
        /// empty FlightHttpModel. Unreadable JSON is reported to analytics and to the user and also
        /// gives the empty model, so the next save overwrites that content. A file holding the JSON
        /// literal null gives null, so callers that use the result directly expect a non-null file.
        /// </summary>
        public static FlightHttpModel GetFlightLocalData()
        {
            FlightHttpModel flightData = new FlightHttpModel();
            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.Flights.ToString()))
            {
                string json = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.Flights.ToString());
                try
                {
                    flightData = JsonConvert.DeserializeObject<FlightHttpModel>(json);
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                    // The message is queued on the main thread through BeginInvokeOnMainThread,
                    // and this method returns without waiting for it to be sent.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send<string>("An error occurred on read local data. This data are remplaced with new data.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    });
                }
            }
            return flightData;
        }

        private static void SaveFlightLocalIfError(string jsonData)
        {
            DependencyService.Get<IFileHelper>().SaveText(string.Format("{0}_v{1}_{2}", Enums.ApplicationFiles.Flights, VersionHelper.AppVersion, DateTime.Now.Ticks), jsonData);
        }

        // Method to save globally flight hour record / debriefing locally
        public static void SaveFlightLocal(FlightHttpModel data, bool copyByRowVerStr = true)
        {
            // Reads the file again rather than using the caller's copy, merges data into it with
            // AddData and writes the result. For example, LoadFlights passes a model that was
            // itself built from the file, so stored flights reach AddData twice: once from the
            // file and once through data.
            FlightHttpModel flightData = GetFlightLocalData();
            flightData.AddData(data, copyByRowVerStr);
            // The file is first overwritten with an empty model and then with the merged one. The
            // second write is what the file holds afterwards; if that write throws, the file is
            // left holding only the empty model.
            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Flights.ToString(), JsonConvert.SerializeObject(new FlightHttpModel()));
            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Flights.ToString(), JsonConvert.SerializeObject(flightData));
        }

        /// <summary>
        /// Builds the page view model for one flight, broadcasts it under RefreshFlight with IsBusy
        /// cleared, and returns it. The server is tried first when reachable. If that gives nothing
        /// or throws, the Flights file is used instead. For flights not yet validated, draft
        /// entries and records from the FHRSavedEntries and FHRs files are laid over the result.
        /// When everything fails, an empty page view model is returned and an error message is
        /// shown.
        /// </summary>
        public static async Task<FlightHourRecordPageViewModel> GetFlight(string tcCode, List<int> sessionsId, int instructorId, SessionViewModel sourceSessionVm = null)
        {
            try
            {
                FlightHourRecordPageViewModel flightPageVM = null;
                bool isReachable = await BackendHelper.IsReachable(null, true, true);
                if (isReachable)
                {
                    try
                    {
                        flightPageVM = await LoadSingleFlight(tcCode, sessionsId, instructorId, sourceSessionVm);
                        FlightViewModel flightVm = flightPageVM.Session.Flight;
                        // When the server returned records, drafts whose InternalParentGuid
                        // matches one of them are removed from the two local draft files, so those
                        // files keep only entries the server copy does not contain.
                        if (flightVm.FlightHourRecords != null && flightVm.FlightHourRecords.Count > 0)
                        {
                            RemoveSavedEntriesAndFhrsLocal(flightVm);
                        }
                    }
                    catch (Exception loadEx)
                    {
                        // A null result from LoadSingleFlight (no subscription or a non-success
                        // status) makes the step above throw when it reads Session, and it ends
                        // here. Load errors are only tracked; flightPageVM stays null in that case
                        // and the local fallback below runs.
                        DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(loadEx, false);
                    }
                }

                // The fallback runs whenever no page came from the server, whether the device is
                // offline or the load failed, and in both cases it shows the no-network message.
                if (flightPageVM == null)
                {
                    try
                    {
                        FlightHttpModel localData = GetFlightLocalData();
                        int sessionId = 0;
                        // For a real flight with a source view model, that flight's SessionId is
                        // used. Otherwise the first requested id is used, or 0 for an empty list,
                        // which matches no stored flight and gives an empty page.
                        if (sourceSessionVm != null)
                        {
                            if (sourceSessionVm.Flight != null && sourceSessionVm.Flight.IsFlight)
                            {
                                sessionId = sourceSessionVm.Flight.SessionId;
                            }
                            else
                            {
                                sessionId = sessionsId.FirstOrDefault();
                            }
                        }
                        else
                        {
                            sessionId = sessionsId.FirstOrDefault();
                        }
                        flightPageVM = FormatResultToFlightPageViewModel(localData, sessionId, sourceSessionVm);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send<string>("No network connection. The display data come from internal data.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        });
                    }
                    catch (Exception localEx)
                    {
                        DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(localEx, false);
                    }
                }

                if (flightPageVM != null)
                {
                    // Local drafts are only added to flights that are not validated; a validated
                    // flight shows exactly what the server or the file returned.
                    if (!flightPageVM.Session.Flight.Validate)
                    {
                        List<FhrSavedEntryViewModel> savedEntries = new List<FhrSavedEntryViewModel>();
                        if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.FHRSavedEntries.ToString()))
                        {
                            string savedEntriesJson = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.FHRSavedEntries.ToString());
                            savedEntries = JsonConvert.DeserializeObject<List<FhrSavedEntryViewModel>>(savedEntriesJson);
                        }

                        IEnumerable<FhrSavedEntryViewModel> flightSavedEntries = null;
                        // Drafts are matched by FlightId for real flights and by SessionId for
                        // simulator sessions, which is the key rule used across this class.
                        if (flightPageVM.Session.Flight.IsFlight)
                        {
                            flightSavedEntries = savedEntries.Where(entry => entry.FlightId == flightPageVM.Session.Flight.Id);
                        }
                        else
                        {
                            flightSavedEntries = savedEntries.Where(entry => entry.SessionId == flightPageVM.Session.Flight.SessionId);
                        }

                        // The flight's saved entries are replaced only when at least one draft
                        // matches; otherwise the entries built from server or file data stay.
                        if (ExtensionMethods.Count(flightSavedEntries) != 0)
                        {
                            flightPageVM.Session.Flight.FhrSavedEntries = new ObservableCollection<FhrSavedEntryViewModel>(flightSavedEntries);
                        }

                        List<FlightHourRecordViewModel> fhrs = new List<FlightHourRecordViewModel>();
                        if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.FHRs.ToString()))
                        {
                            string fhrsJson = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.FHRs.ToString());
                            fhrs = JsonConvert.DeserializeObject<List<FlightHourRecordViewModel>>(fhrsJson);
                        }

                        // Records are picked from the FHRs file by matching InternalParentGuid
                        // against the saved entries now on the flight, and they replace the
                        // flight's record list as a whole. When the flight has no entries, the
                        // list becomes empty.
                        IEnumerable<FlightHourRecordViewModel> flightFhrs = fhrs.Where(fhr => flightPageVM.Session.Flight.FhrSavedEntries.Select(o => o.InternalParentGuid).Contains(fhr.InternalParentGuid));
                        flightPageVM.Session.Flight.FlightHourRecords = flightFhrs.ToList();
                    }
                }
                else
                {
                    flightPageVM = new FlightHourRecordPageViewModel();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send<string>("An error occured while trying to get flight. Please try again later.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    });
                }

                // IsBusy is cleared and the page is broadcast on every path that reaches this
                // point, including the empty error page. Exceptions thrown above skip both steps.
                flightPageVM.IsBusy = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<FlightHourRecordPageViewModel>(flightPageVM, Enums.MessagingCenterKey.RefreshFlight.ToString());
                });
                return flightPageVM;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches one flight, chosen by the first id in sessionsId, and returns its page view
        /// model. It returns null without an active subscription or on a non-success HTTP status.
        /// For flight sessions, mission statuses from the server records are copied onto the
        /// matching pilot missions of sourceSessionVm. When the server returns no records, the
        /// locally stored page is copied in; when it returns some, the server data is merged into
        /// the Flights file.
        /// </summary>
        public static async Task<FlightHourRecordPageViewModel> LoadSingleFlight(string tcCode, List<int> sessionsId, int subscriberId, SessionViewModel sourceSessionVm = null)
        {
            FlightHourRecordPageViewModel flightPageVM = null;
            try
            {
                if (!SubscriptionHelper.DeviceHasActiveSubscriptions())
                {
                    return flightPageVM;
                }

                GetFlightRequestHttpModel request = new GetFlightRequestHttpModel
                {
                    TrainingCenterCode = tcCode,
                    InstructorId = subscriberId,
                    ListOfSessionId = sessionsId
                };
                string json = JsonConvert.SerializeObject(request);
                var response = await RequestHelper.PostAsync(BackendHelper.UrlWebServiceGetFlightHourRecord, json);
                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    MctApiResponse<FlightHttpModel, int> result = JsonConvert.DeserializeObject<MctApiResponse<FlightHttpModel, int>>(content);
                    switch (result.ResponseType)
                    {
                        case 0:
                            {
                                // All ids are sent, but only the first one decides which flight is
                                // shown; an empty list gives 0.
                                int firstSessionId = sessionsId.FirstOrDefault();
                                FlightHttpModel data = result.Data;
                                if (data != null)
                                {
                                    Flight flight = data.Sessions.Where(o => o.SessionId == firstSessionId).FirstOrDefault();
                                    if (flight != null)
                                    {
                                        List<FlightHourRecord> fhrs = flight.FlightHourRecord;
                                        if (fhrs != null && fhrs.Count > 0)
                                        {
                                            // This is the same flight object found just above, so
                                            // Validate is set on the object that
                                            // FormatResultToFlightPageViewModel reads next.
                                            result.Data.Sessions.Where(o => o.SessionId == firstSessionId).FirstOrDefault().Validate = true;
                                        }
                                    }
                                }

                                flightPageVM = FormatResultToFlightPageViewModel(result.Data, firstSessionId, sourceSessionVm);
                                // Statuses are copied into pilots only for flight sessions that
                                // have a source view model. The retry after login passes null here
                                // and so skips this step.
                                if (sourceSessionVm != null && sourceSessionVm.IsFlight)
                                {
                                    foreach (FlightHourRecordViewModel fhr in flightPageVM.Session.Flight.FlightHourRecords)
                                    {
                                        // A record belongs to its trainee, or to its instructor
                                        // when TraineeId is null.
                                        // CheckMissionStatusInconsistencyInFhrTrainee assigns
                                        // records to pilots in the same way.
                                        int? pilotId = null;
                                        if (!fhr.TraineeId.HasValue)
                                        {
                                            pilotId = fhr.InstructorId;
                                        }
                                        else
                                        {
                                            pilotId = fhr.TraineeId;
                                        }

                                        // Expects each record's pilot, each mission's teaching
                                        // unit and each status code to exist on the source view
                                        // model. FirstOrDefault returns null otherwise, the reads
                                        // below throw, and the outer catch reports and rethrows.
                                        PilotViewModel pilot = sourceSessionVm.Pilots.FirstOrDefault(o => o.Id == pilotId);
                                        if (fhr.Missions != null)
                                        {
                                            foreach (FlightMissionViewModel mission in fhr.Missions)
                                            {
                                                EntityLightViewModel missionStatus = mission.Status;
                                                FlightMissionViewModel pilotMission = pilot.Missions.FirstOrDefault(o => o.TeachingUnit == mission.TeachingUnit);
                                                // The record carries only a status code, so the full
                                                // status entry is looked up by code in the pilot
                                                // mission's AllStatusMissions list. Copy then writes
                                                // it into Status, and SelectedStatus is set to the
                                                // list entry with that code.
                                                EntityLightViewModel statusMission = pilotMission.AllStatusMissions.Where(o => o.Code == missionStatus.Code).FirstOrDefault();
                                                pilotMission.Status = pilotMission.Status ?? new EntityLightViewModel();
                                                pilotMission.Status = pilotMission.Status.Copy(statusMission, false, true);
                                                pilotMission.SelectedStatus = pilotMission.AllStatusMissions.FirstOrDefault(o => o.Code == statusMission.Code);
                                            }
                                        }
                                    }
                                }

                                // FormatResultToFlightPageViewModel always returns an object, so
                                // localPageVM is never null, and the choice depends only on
                                // whether the server returned records. For example, if the server
                                // returns the flight with zero records while the file holds two,
                                // the page becomes a copy of the local page.
                                FlightHourRecordPageViewModel localPageVM = FormatResultToFlightPageViewModel(GetFlightLocalData(), firstSessionId, sourceSessionVm);
                                if (localPageVM != null && !flightPageVM.Session.Flight.FlightHourRecords.Any())
                                {
                                    flightPageVM = flightPageVM ?? new FlightHourRecordPageViewModel();
                                    flightPageVM = flightPageVM.Copy(localPageVM, true, true);
                                }
                                else if (flightPageVM.Session.Flight.FlightHourRecords.Any())
                                {
                                    // Server data with records is merged into the Flights file
                                    // with the row-version flag set to false, unlike LoadFlights,
                                    // which passes true.
                                    SaveFlightLocal(data, false);
                                }
                                break;
                            }
                        case 2:
                            try
                            {
                                LoginResult loginResult = await SubscriptionHelper.Login(null, null, true);
                                if (loginResult != null && loginResult.IsOk)
                                {
                                    // The retry after login passes null as sourceSessionVm, so its
                                    // result has no resource code or engine type from the source
                                    // and no status copy into pilots.
                                    return await LoadSingleFlight(tcCode, sessionsId, subscriberId, null);
                                }
                            }
                            catch (Exception loginEx)
                            {
                                throw new Exception(loginEx.Message, loginEx);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                throw new Exception(ex.Message, ex);
            }
            return flightPageVM;
        }

        // Check if there is trainee none completed mission for current trainee
        public static bool CheckMissionStatusInconsistencyInFhrTrainee(List<PilotViewModel> pilots, List<FlightHourRecordViewModel> fhrs)
        {
            foreach (PilotViewModel pilot in pilots)
            {
                List<FlightMissionViewModel> missions = new List<FlightMissionViewModel>();
                List<FlightHourRecordViewModel> pilotFhrs = fhrs.Where(o =>
                    ((!o.TraineeId.HasValue && o.InstructorId == pilot.Id) || o.TraineeId == pilot.Id)
                    && (o.TraineeRoleCode == "SPICA" || o.TraineeRoleCode == "PIC" || o.TraineeRoleCode == "DC")).ToList();

                // A pilot needs at least two such records. With only one there is nothing to
                // compare, missions stays empty and the pilot is skipped.
                if (pilotFhrs != null && pilotFhrs.Count > 1)
                {
                    foreach (FlightHourRecordViewModel fhr in pilotFhrs)
                    {
                        List<FlightMissionViewModel> fhrMissions = fhr.Missions;
                        if (fhrMissions != null && fhrMissions.Count > 0)
                        {
                            foreach (FlightMissionViewModel fhrMission in fhrMissions)
                            {
                                missions.Add(fhrMission);
                            }
                        }
                    }
                }

                if (missions != null && missions.Count > 0)
                {
                    List<string> duplicatedTeachingUnits = new List<string>();
                    // A teaching unit seen n times is added n times to duplicatedTeachingUnits.
                    // The check below then runs once per copy with the same result, so the repeats
                    // change the amount of work but not the answer.
                    foreach (FlightMissionViewModel mission in missions)
                    {
                        int count = ExtensionMethods.Count(missions.Where(o => o.TeachingUnit == mission.TeachingUnit).ToList());
                        if (count > 1)
                        {
                            duplicatedTeachingUnits.Add(mission.TeachingUnit);
                        }
                    }

                    if (duplicatedTeachingUnits.Count > 0)
                    {
                        foreach (string tu in duplicatedTeachingUnits)
                        {
                            // Occurrences are sorted by FromDate. The check fails when any
                            // occurrence before the last has status C, or when one has PC and any
                            // later one has NS or CA. For example, unit X at 09:00 PC then 10:30
                            // CA returns true, while 09:00 PC then 10:30 C returns false.
                            List<FlightMissionViewModel> tuMissions = missions.Where(o => o.TeachingUnit == tu).OrderBy(p => p.FromDate).ToList();
                            for (int i = 0; i < tuMissions.Count - 1; i++)
                            {
                                if (tuMissions[i].Status.Code == "C")
                                {
                                    return true;
                                }
                                for (int j = i + 1; j < tuMissions.Count; j++)
                                {
                                    if (tuMissions[i].Status.Code == "PC")
                                    {
                                        if (tuMissions[j].Status.Code == "NS" || tuMissions[j].Status.Code == "CA")
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tells whether a new block time clashes with existing records. A new block off conflicts
        /// when any record starts before it, and a new block on conflicts when any record ends
        /// after it. For example, with a record from 10:00 to 11:00, block off 10:15 and block on
        /// 10:45 both return true, while block on 11:00 returns false. No records means no
        /// conflict.
        /// </summary>
        public static bool CheckBlockOnOffInconsistencyWithExistingFhrs(SessionViewModel sessionVm, DateTime newDate, Enums.BlockType blockType)
        {
            List<FlightHourRecordViewModel> fhrs = sessionVm.Flight.FlightHourRecords;
            if (fhrs != null && fhrs.Count > 0)
            {
                if (blockType == Enums.BlockType.BlockOff)
                {
                    foreach (FlightHourRecordViewModel fhr in fhrs)
                    {
                        if (fhr.DatetimeStart < newDate)
                        {
                            return true;
                        }
                    }
                }
                if (blockType == Enums.BlockType.BlockOn)
                {
                    foreach (FlightHourRecordViewModel fhr in fhrs)
                    {
                        if (fhr.DatetimeEnd > newDate)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the partially completed missions still open for a trainee. For each of the
        /// trainee's saved entries, it finds the record with the same InternalParentGuid and the
        /// same trainee, then collects that record's PC missions and the teaching units it marks C.
        /// </summary>
        public static List<FlightMissionViewModel> GetPartiallyCompletedMissionListForTrainee(PilotViewModel selectedTrainee, FlightViewModel flight)
        {
            List<FlightMissionViewModel> missions = new List<FlightMissionViewModel>();
            List<FhrSavedEntryViewModel> traineeSavedEntries = flight.FhrSavedEntries.Where(o => o.TraineeId == selectedTrainee.Id).ToList();
            List<string> completedTeachingUnits = new List<string>();
            // With no saved entries for the trainee, the empty list is returned.
            if (traineeSavedEntries != null && traineeSavedEntries.Count > 0)
            {
                foreach (FhrSavedEntryViewModel fhrSavedEntry in traineeSavedEntries)
                {
                    FlightHourRecordViewModel fhr = flight.FlightHourRecords.Where(o => o.InternalParentGuid == fhrSavedEntry.InternalParentGuid && fhrSavedEntry.TraineeId == o.TraineeId).FirstOrDefault();
                    if (fhr != null)
                    {
                        List<FlightMissionViewModel> partiallyCompleted = fhr.Missions.Where(o => o.Status.Code == "PC").ToList();
                        if (partiallyCompleted != null && partiallyCompleted.Count > 0)
                        {
                            foreach (FlightMissionViewModel mission in partiallyCompleted)
                            {
                                missions.Add(mission);
                            }
                        }

                        List<FlightMissionViewModel> completed = fhr.Missions.Where(o => o.Status.Code == "C").ToList();
                        if (completed != null && completed.Count > 0)
                        {
                            foreach (FlightMissionViewModel mission in completed)
                            {
                                completedTeachingUnits.Add(mission.TeachingUnit);
                            }
                        }
                    }
                }

                // Units completed in any entry are removed first. Then only the latest PC mission
                // per unit is kept, because GroupBy keeps the descending FromDate order inside
                // each group. For example, A PC at 09:00 and 11:00 plus B PC at 09:00 and C at
                // 10:00 leaves only A at 11:00.
                missions.RemoveAll(o => completedTeachingUnits.Contains(o.TeachingUnit));
                missions = missions.OrderByDescending(o => o.FromDate).GroupBy(o => o.TeachingUnit).Select(o => o.FirstOrDefault()).ToList();
            }
            return missions;
        }

        /// <summary>
        /// Writes the session's flight into the Flights file. It converts the flight with
        /// GetFlightFromFlightViewModel, wraps it in a one-flight model, merges that into the
        /// stored model through AddData with the given flag, and then does the same empty-then-full
        /// write as SaveFlightLocal. Unlike SaveFlightLocal(SessionViewModel), it adds no
        /// instructors or trainees and leaves the Sessions file alone.
        /// </summary>
        public static void AddOrUpdateLocalData(SessionViewModel sessionVm, bool updateByRowVerStr = true)
        {
            FlightHttpModel flightData = GetFlightLocalData();
            FlightHttpModel newData = new FlightHttpModel { Sessions = new List<Flight>() };
            Flight flight = GetFlightFromFlightViewModel(sessionVm);
            newData.Sessions.Add(flight);
            flightData.AddData(newData, updateByRowVerStr);
            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Flights.ToString(), JsonConvert.SerializeObject(new FlightHttpModel()));
            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Flights.ToString(), JsonConvert.SerializeObject(flightData));
        }

        /// <summary>
        /// Convert flight data to FlightHourRecordPageViewModel
        /// </summary>
        /// <param name="flightData">Flight Data</param>
        /// <param name="sessionId">Current Session Id</param>
        /// <returns>FlightHourRecordPageViewModel</returns>
        private static FlightHourRecordPageViewModel FormatResultToFlightPageViewModel(FlightHttpModel flightData, int sessionId, SessionViewModel sourceSessionVm)
        {
            // Always returns a new page view model, which is filled only when flightData contains
            // a flight with this session id; the first match is used. Flight fields are copied
            // with IsEditable false, and the integer save statuses are cast to FlightSaveStatus.
            // Records are mapped one to one, and a display row (saved entry) is built for each
            // record whose role should be listed.
            FlightHourRecordPageViewModel pageVm = new FlightHourRecordPageViewModel();
            if (flightData != null)
            {
                Flight flight = flightData.Sessions.FirstOrDefault(o => o.SessionId == sessionId);
                if (flight != null)
                {
                    pageVm.Session.Flight.Id = flight.FlightId;
                    pageVm.Session.Flight.SessionId = flight.SessionId;
                    pageVm.Session.Flight.IsFlight = flight.IsFlight;
                    pageVm.Session.Flight.DateTimeStart = flight.DatetimeStart;
                    pageVm.Session.Flight.DateTimeEnd = flight.DatetimeEnd;
                    pageVm.Session.Flight.RowVerStr = flight.RowVerStr;
                    pageVm.Session.Flight.IsEditable = false;
                    pageVm.Session.Flight.Validate = flight.Validate;
                    pageVm.Session.Flight.BlockOffSaveStatus = (Constants.FlightSaveStatus)flight.BlockOffSaveStatus;
                    pageVm.Session.Flight.BlockOnSaveStatus = (Constants.FlightSaveStatus)flight.BlockOnSaveStatus;
                    pageVm.Session.Flight.PhysicalResourceSaveStatus = (Constants.FlightSaveStatus)flight.PhysicalResourceSaveStatus;
                    pageVm.Session.Flight.FlightHourRecordSaveStatus = (Constants.FlightSaveStatus)flight.FlightHourRecordSaveStatus;
                    // Resource code and engine type are taken from the source view model rather
                    // than from flightData, and they keep their default values when no source is
                    // given.
                    if (sourceSessionVm != null && sourceSessionVm.Flight != null)
                    {
                        pageVm.Session.Flight.PhysicalResourceCode = sourceSessionVm.Flight.PhysicalResourceCode;
                        pageVm.Session.Flight.SingleMultiEngine = sourceSessionVm.Flight.SingleMultiEngine;
                    }

                    // The stored flight's FlightHourRecord list must not be null. A record without
                    // MissionValues gets an empty mission list. Only Status.Code is filled for
                    // each mission; SelectedStatus is not set here.
                    pageVm.Session.Flight.FlightHourRecords = flight.FlightHourRecord.Select(o => new FlightHourRecordViewModel
                    {
                        FlightId = o.FlightId,
                        Id = o.Id,
                        PhysicalResourceId = o.PhysicalResourceId,
                        FFSSessionDuration = o.FFSSessionDuration,
                        TraineeId = o.TraineeId,
                        InstructorId = o.InstructorId,
                        LocationStart = o.LocationStart,
                        LocationEnd = o.LocationEnd,
                        AirportFromId = o.AirportFromId,
                        AirportToId = o.AirportToId,
                        DatetimeStart = o.DatetimeStart,
                        DatetimeEnd = o.DatetimeEnd,
                        IsInstructorPilot = o.IsInstructorPilot,
                        TraineeRoleId = o.TraineeRoleId,
                        TraineeRoleCode = o.TraineeRoleCode,
                        InstructorRoleId = o.InstructorRoleId,
                        InstructorRoleCode = o.InstructorRoleCode,
                        NumberOfTakeOffDay = o.NumberOfTakeOffDay,
                        NumberOfTakeOffNight = o.NumberOfTakeOffNight,
                        NumberOfLandingDay = o.NumberOfLandingDay,
                        NumberOfLandingNight = o.NumberOfLandingNight,
                        NumberOfApproach2dDay = o.NumberOfApproach2dDay,
                        NumberOfApproach2dNight = o.NumberOfApproach2dNight,
                        NumberOfApproach3dDay = o.NumberOfApproach3dDay,
                        NumberOfApproach3dNight = o.NumberOfApproach3dNight,
                        NumberOfApproachCatIIDay = o.NumberOfApproachCatIIDay,
                        NumberOfApproachCatIINight = o.NumberOfApproachCatIINight,
                        NumberOfApproachCatIIIDay = o.NumberOfApproachCatIIIDay,
                        NumberOfApproachCatIIINight = o.NumberOfApproachCatIIINight,
                        NightDuration = o.NightDuration,
                        XcountryDuration = o.XcountryDuration,
                        IfrDuration = o.IfrDuration,
                        SeDuration = o.SeDuration,
                        MeDuration = o.MeDuration,
                        PfDuration = o.PfDuration,
                        PmDuration = o.PmDuration,
                        TotalFlightDuration = o.TotalFlightDuration,
                        Comment = o.Comment,
                        RowVerStr = o.RowVerStr,
                        InternalParentGuid = o.InternalParentGuid,
                        InternalGuid = o.InternalGuid,
                        IsEditable = false,
                        Missions = o.MissionValues != null
                            ? o.MissionValues.Select(p => new FlightMissionViewModel
                            {
                                SessionId = p.SessionId,
                                Status = new EntityLightViewModel { Code = p.MissionStatusCode },
                                FhrInternalGuid = o.InternalGuid,
                                FromDate = p.BeginDate,
                                ToDate = p.EndDate,
                                TeachingUnit = p.TU
                            }).ToList()
                            : new List<FlightMissionViewModel>()
                    }).ToList();

                    // Rows are listed for trainee roles SPICA, DC and PIC, and for CAPTAIN or
                    // FIRSTOFF only with a pilot flying duration above zero. For example, a
                    // FIRSTOFF record with PfDuration 00:00 gets no row but stays in
                    // FlightHourRecords.
                    var fhrsToDisplay = pageVm.Session.Flight.FlightHourRecords.Where(o =>
                        o.TraineeRoleCode == "SPICA" || o.TraineeRoleCode == "DC" || o.TraineeRoleCode == "PIC"
                        || (o.TraineeRoleCode == "CAPTAIN" && o.PfDuration > TimeSpan.Zero)
                        || (o.TraineeRoleCode == "FIRSTOFF" && o.PfDuration > TimeSpan.Zero));

                    foreach (FlightHourRecordViewModel fhr in fhrsToDisplay)
                    {
                        // The pilot name comes from Trainees when the record has a trainee and
                        // from Instructors otherwise. When the person is not found, both
                        // null-conditional parts are null and the name becomes a single space.
                        FhrSavedEntryViewModel savedEntry = new FhrSavedEntryViewModel
                        {
                            Id = fhr.Id,
                            FlightId = fhr.FlightId,
                            TraineeId = fhr.TraineeId,
                            InstructorId = fhr.InstructorId,
                            TraineeRoleId = fhr.TraineeRoleId,
                            TraineeRoleCode = fhr.TraineeRoleCode,
                            Pilot = fhr.TraineeId.HasValue
                                ? flightData.Trainees?.FirstOrDefault(p => p.TraineeId == fhr.TraineeId)?.FirstName + " " + flightData.Trainees?.FirstOrDefault(p => p.TraineeId == fhr.TraineeId)?.LastName
                                : flightData.Instructors?.FirstOrDefault(p => p.Id == fhr.InstructorId)?.FirstName + " " + flightData.Instructors?.FirstOrDefault(p => p.Id == fhr.InstructorId)?.LastName,
                            PilotType = fhr.TraineeId.HasValue ? PilotType.Trainee : PilotType.Instructor,
                            Role = fhr.TraineeRoleCode,
                            FromDate = fhr.DatetimeStart,
                            ToDate = fhr.DatetimeEnd,
                            FlightTime = fhr.TotalFlightDuration,
                            FromStr = FlightHourRecordHelper.FormatTimeSpanToStringWithHoursAndMinutes(fhr.DatetimeStart.TimeOfDay),
                            ToStr = FlightHourRecordHelper.FormatTimeSpanToStringWithHoursAndMinutes(fhr.DatetimeEnd.TimeOfDay),
                            FlightTimeStr = FlightHourRecordHelper.FormatTimeSpanToStringWithHoursAndMinutes(fhr.TotalFlightDuration),
                            IsEditable = false,
                            InternalParentGuid = fhr.InternalParentGuid
                        };
                        pageVm.Session.Flight.FhrSavedEntries.Add(savedEntry);
                    }
                }
            }
            return pageVm;
        }

        /// <summary>
        /// Sets IsEditable on each entry to the given value, which defaults to true; pass false to
        /// lock the entries.
        /// </summary>
        public static void MakeSavedEntryReadOnly(ObservableCollection<FhrSavedEntryViewModel> savedEntries, bool isEditable = true)
        {
            foreach (FhrSavedEntryViewModel savedEntry in savedEntries)
            {
                savedEntry.IsEditable = isEditable;
            }
        }

        /// <summary>
        /// Locks the whole page after validation: the flight, the selected record, every pilot and
        /// their missions, the instructors, the entries and the records. SelectedFlightHourRecord
        /// and the collections are used directly, so they must not be null.
        /// </summary>
        public static void MakeFhrReadOnlyNextToValidate(SessionViewModel sessionVm)
        {
            sessionVm.Flight.IsEditable = false;
            sessionVm.Flight.SelectedFlightHourRecord.IsEditable = false;
            sessionVm.Pilots.ForEach(x => x.IsEditable = false);
            sessionVm.Pilots.ForEach(x => x.Missions?.ForEach(o => o.IsEditable = false));
            sessionVm.Instructors.ForEach(x => x.IsEditable = false);
            foreach (FhrSavedEntryViewModel savedEntry in sessionVm.Flight.FhrSavedEntries)
            {
                savedEntry.IsEditable = false;
            }
            foreach (FlightHourRecordViewModel fhr in sessionVm.Flight.FlightHourRecords)
            {
                fhr.IsEditable = false;
            }
        }

        /// <summary>
        /// Sends the session's records and pending flight changes, always saves the result through
        /// SaveFlightLocal(SessionViewModel), and returns the session's flight. Errors are never
        /// rethrown: they are reported, shown when showMessage is true, and turn a validated flight
        /// into one with HasError. When offline, a validated flight is marked SavedLocally so a
        /// later sync can send it.
        /// </summary>
        public static async Task<FlightViewModel> SaveFlightHourRecords(SessionViewModel sessionVm, bool showMessage = true)
        {
            try
            {
                List<FlightHourRecordViewModel> flightHourRecords = sessionVm.Flight.FlightHourRecords;
                string trainingCenterCode = sessionVm.TcCode;
                int subscribedInstructorId = sessionVm.SubscribedInstructorId;
                int sessionId = sessionVm.SessionId;
                // Copies the session id and subscriber onto the flight so that
                // GetFlightFromFlightViewModel stores them with it.
                sessionVm.Flight.SessionId = sessionVm.SessionId;
                sessionVm.Flight.SubscribedInstructorId = sessionVm.SubscribedInstructorId;

                bool isReachable = await BackendHelper.IsReachable(null, true, true);
                if (isReachable)
                {
                    try
                    {
                        // Pending block on, block off and equipment changes are sent first, in
                        // that order, each only while still SavedLocally. Each of these calls
                        // throws on failure, which goes to the catch below, and the records are
                        // then not sent.
                        if (sessionVm.IsFlight)
                        {
                            if (sessionVm.Flight.BlockOnSaveStatus == Constants.FlightSaveStatus.SavedLocally)
                            {
                                await SaveFlightBlockOnOff(sessionVm, Enums.BlockType.BlockOn, showMessage);
                            }
                            if (sessionVm.Flight.BlockOffSaveStatus == Constants.FlightSaveStatus.SavedLocally)
                            {
                                await SaveFlightBlockOnOff(sessionVm, Enums.BlockType.BlockOff, showMessage);
                            }
                            if (sessionVm.Flight.PhysicalResourceSaveStatus == Constants.FlightSaveStatus.SavedLocally)
                            {
                                await SavePhysicalResourceFhr(sessionVm.Flight.Id, sessionVm.Flight.PhysicalResourceCode, sessionVm.TcCode, showMessage);
                            }
                        }

                        if (!sessionVm.IsFlight)
                        {
                            // A simulator session needs a server flight object before its records
                            // can be saved. CreateFlightObjectForSimu puts the new id on
                            // sessionVm.Flight.Id and throws when no id comes back, and that id is
                            // then written on every record.
                            await CreateFlightObjectForSimu(sessionVm);
                            foreach (FlightHourRecordViewModel fhr in flightHourRecords)
                            {
                                fhr.FlightId = sessionVm.Flight.Id;
                            }
                        }

                        FlightHourRecordPageViewModel result = await SaveFlightHourRecordsToMyTeam(flightHourRecords, trainingCenterCode, subscribedInstructorId, sessionId, sessionVm);
                        // A null result (no active subscription, a non-success status or an
                        // unhandled response type) changes no status and shows no message.
                        if (result != null)
                        {
                            if (!result.HasError)
                            {
                                // Success marks the records and both block times SavedInDatabase;
                                // the equipment and cancellation statuses are left as they are.
                                sessionVm.Flight.FlightHourRecordSaveStatus = Constants.FlightSaveStatus.SavedInDatabase;
                                sessionVm.Flight.BlockOffSaveStatus = Constants.FlightSaveStatus.SavedInDatabase;
                                sessionVm.Flight.BlockOnSaveStatus = Constants.FlightSaveStatus.SavedInDatabase;
                                if (showMessage)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        MessagingCenter.Send<string>("The current flight hour record / debriefing is validated successfully.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                                    });
                                }
                            }
                            else
                            {
                                sessionVm.Flight.Validate = false;
                                sessionVm.Flight.HasError = true;
                                if (showMessage)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        MessagingCenter.Send<string>("An error occured while trying to save the current flight hour record / debriefing. Please try later.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                                    });
                                }
                            }
                        }
                    }
                    catch (Exception saveEx)
                    {
                        // Only a validated flight is switched to not validated with HasError set;
                        // unvalidated drafts keep their flags.
                        if (sessionVm.Flight.Validate)
                        {
                            sessionVm.Flight.Validate = false;
                            sessionVm.Flight.HasError = true;
                        }
                        DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(saveEx, false);
                        if (showMessage)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                MessagingCenter.Send<string>("An error occured while trying to save the current flight hour record / debriefing. Please try later.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                            });
                        }
                    }
                }
                else if (sessionVm.Flight.Validate)
                {
                    sessionVm.Flight.FlightHourRecordSaveStatus = Constants.FlightSaveStatus.SavedLocally;
                    if (showMessage)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send<string>("No network available. Your flight hour record / debriefing is stored locally. Please re-open the app when under network to synchronize data.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        });
                    }
                }

                // This call uses the SessionViewModel overload, which replaces the stored flight
                // and updates the Sessions file. It runs on every path that does not throw, online
                // or offline.
                SaveFlightLocal(sessionVm);
                MessagingCenter.Send<SimplePlanningRefreshModel>(new SimplePlanningRefreshModel { ListSessionIds = new List<int> { sessionVm.SessionId } }, Enums.MessagingCenterKey.RefreshPlanningFHR.ToString());
            }
            catch (Exception ex)
            {
                if (sessionVm.Flight.Validate)
                {
                    sessionVm.Flight.Validate = false;
                    sessionVm.Flight.HasError = true;
                }
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                if (showMessage)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send<string>("An error occured while trying to save the current flight hour record / debriefing. Please try later.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    });
                }
            }
            return sessionVm.Flight;
        }

        /// <summary>
        /// Save flight hour records to MyTeam database
        /// </summary>
        /// <param name="flightHourRecords">Flight Hour Records list</param>
        /// <param name="trainingCenterCode">Trainging Center Code</param>
        /// <param name="subscribedInstructorId">Subscribed Instructor Id</param>
        /// <param name="sessionId">Session Id</param>
        /// <returns>FlightHourRecordPageViewModel</returns>
        private static async Task<FlightHourRecordPageViewModel> SaveFlightHourRecordsToMyTeam(List<FlightHourRecordViewModel> flightHourRecords, string trainingCenterCode, int subscribedInstructorId, int sessionId, SessionViewModel sourceSessionVm)
        {
            // Posts all records of a session in one write model together with the flight comment.
            // It returns the page built from the server answer, a page with HasError set for
            // response type 4, or null without a subscription, on a non-success status or for any
            // other response type.
            FlightHourRecordPageViewModel flightPageVM = null;
            try
            {
                if (!SubscriptionHelper.DeviceHasActiveSubscriptions())
                {
                    return flightPageVM;
                }

                List<FlightHourRecord> fhrs = new List<FlightHourRecord>();
                // Every record is sent, including those flagged ToBeDeleted; IsModified and
                // ToBeDeleted are passed through unchanged.
                foreach (FlightHourRecordViewModel flightHourRecord in flightHourRecords)
                {
                    // Only missions with a selected status whose Id is above zero are sent, so a
                    // mission left without a chosen status is dropped. InternalGuid.Value needs
                    // the record to have a GUID whenever it has such a mission.
                    fhrs.Add(new FlightHourRecord
                    {
                        Id = flightHourRecord.Id,
                        FlightId = flightHourRecord.FlightId,
                        PhysicalResourceId = flightHourRecord.PhysicalResourceId,
                        FFSSessionDuration = flightHourRecord.FFSSessionDuration,
                        TraineeId = flightHourRecord.TraineeId,
                        InstructorId = flightHourRecord.InstructorId,
                        LocationStart = flightHourRecord.LocationStart,
                        LocationEnd = flightHourRecord.LocationEnd,
                        AirportFromId = flightHourRecord.AirportFromId,
                        AirportToId = flightHourRecord.AirportToId,
                        DatetimeStart = flightHourRecord.DatetimeStart,
                        DatetimeEnd = flightHourRecord.DatetimeEnd,
                        IsInstructorPilot = flightHourRecord.IsInstructorPilot,
                        TraineeRoleId = flightHourRecord.TraineeRoleId,
                        TraineeRoleCode = flightHourRecord.TraineeRoleCode,
                        InstructorRoleId = flightHourRecord.InstructorRoleId,
                        InstructorRoleCode = flightHourRecord.InstructorRoleCode,
                        PicName = flightHourRecord.PicName,
                        NumberOfTakeOffDay = flightHourRecord.NumberOfTakeOffDay,
                        NumberOfTakeOffNight = flightHourRecord.NumberOfTakeOffNight,
                        NumberOfLandingDay = flightHourRecord.NumberOfLandingDay,
                        NumberOfLandingNight = flightHourRecord.NumberOfLandingNight,
                        NumberOfApproach2dDay = flightHourRecord.NumberOfApproach2dDay,
                        NumberOfApproach2dNight = flightHourRecord.NumberOfApproach2dNight,
                        NumberOfApproach3dDay = flightHourRecord.NumberOfApproach3dDay,
                        NumberOfApproach3dNight = flightHourRecord.NumberOfApproach3dNight,
                        NumberOfApproachCatIIDay = flightHourRecord.NumberOfApproachCatIIDay,
                        NumberOfApproachCatIINight = flightHourRecord.NumberOfApproachCatIINight,
                        NumberOfApproachCatIIIDay = flightHourRecord.NumberOfApproachCatIIIDay,
                        NumberOfApproachCatIIINight = flightHourRecord.NumberOfApproachCatIIINight,
                        NightDuration = flightHourRecord.NightDuration,
                        XcountryDuration = flightHourRecord.XcountryDuration,
                        IfrDuration = flightHourRecord.IfrDuration,
                        SeDuration = flightHourRecord.SeDuration,
                        MeDuration = flightHourRecord.MeDuration,
                        PfDuration = flightHourRecord.PfDuration,
                        PmDuration = flightHourRecord.PmDuration,
                        TotalFlightDuration = flightHourRecord.TotalFlightDuration,
                        Comment = flightHourRecord.Comment,
                        RowVerStr = flightHourRecord.RowVerStr,
                        IsModified = flightHourRecord.IsModified,
                        ToBeDeleted = flightHourRecord.ToBeDeleted,
                        InternalParentGuid = flightHourRecord.InternalParentGuid,
                        InternalGuid = flightHourRecord.InternalGuid,
                        MissionValues = flightHourRecord.Missions != null
                            ? flightHourRecord.Missions
                                .Where(o => o.SelectedStatus != null && o.SelectedStatus.Id > 0)
                                .Select(o => new MissionValue
                                {
                                    FhrInternalGuid = flightHourRecord.InternalGuid.Value,
                                    MissionStatusId = o.SelectedStatus.Id.Value,
                                    SessionId = o.SessionId,
                                    BeginDate = o.FromDate,
                                    EndDate = o.ToDate
                                }).ToList()
                            : new List<MissionValue>()
                    });
                }

                // sourceSessionVm must not be null, because the flight comment is read from its
                // Flight.
                FlightHourRecordWriteModel writeModel = new FlightHourRecordWriteModel
                {
                    TrainingCenterCode = trainingCenterCode,
                    InstructorId = subscribedInstructorId,
                    SessionId = sessionId,
                    FlightHourRecords = fhrs,
                    FlightFHRComment = sourceSessionVm.Flight.FlightFHRComment
                };
                string json = JsonConvert.SerializeObject(writeModel);
                var response = await RequestHelper.PostAsync(BackendHelper.UrlWebServiceSaveFlightHourRecords, json);
                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    MctApiResponse<FlightHttpModel, int> result = JsonConvert.DeserializeObject<MctApiResponse<FlightHttpModel, int>>(content);
                    switch (result.ResponseType)
                    {
                        case 0:
                            flightPageVM = FormatResultToFlightPageViewModel(result.Data, sessionId, sourceSessionVm);
                            break;
                        case 2:
                            try
                            {
                                LoginResult loginResult = await SubscriptionHelper.Login(null, null, true);
                                if (loginResult != null && loginResult.IsOk)
                                {
                                    // After a successful re-login, the same records are sent again
                                    // and that result is returned. If the login fails, the method
                                    // goes on to return null.
                                    return await SaveFlightHourRecordsToMyTeam(flightHourRecords, trainingCenterCode, subscribedInstructorId, sessionId, sourceSessionVm);
                                }
                            }
                            catch (Exception loginEx)
                            {
                                throw new Exception(loginEx.Message, loginEx);
                            }
                            break;
                        case 4:
                            flightPageVM = new FlightHourRecordPageViewModel { HasError = true };
                            return flightPageVM;
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                throw new Exception(ex.Message, ex);
            }
            return flightPageVM;
        }

        /// <summary>
        /// Returns the stored model cut down to the flights still to be sent. With the default
        /// false, a flight is kept when it has pending changes or when HasError is true. The
        /// filtered model is not written back to the file.
        /// </summary>
        public static FlightHttpModel GetFlightsToSynchronize(bool excludeFlightInError = false)
        {
            FlightHttpModel flightData = GetFlightLocalData();
            if (flightData == null || flightData.Sessions == null)
            {
                return flightData;
            }
            List<Flight> flights = flightData.Sessions.Where(o => o.HasPendingChanges || o.HasError == !excludeFlightInError).ToList();
            flightData.Sessions = flights;
            return flightData;
        }

        /// <summary>
        /// Builds the rows of the synchronization page. For each pending or failed flight, it finds
        /// the planning session in the Sessions file (by FlightId for real flights, by SessionId
        /// otherwise) and adds a row with course, times, people and a status message. Flights
        /// without a matching session are left out. Any exception only shows a message and returns
        /// the rows built so far.
        /// </summary>
        public static PageFlightSynchronizationViewModel LoadFlightsToSynchronize()
        {
            PageFlightSynchronizationViewModel pageVm = new PageFlightSynchronizationViewModel();
            try
            {
                FlightHttpModel flightData = GetFlightsToSynchronize(false);
                if (flightData == null)
                {
                    return pageVm;
                }
                if (flightData.Sessions == null)
                {
                    return pageVm;
                }
                List<Flight> flights = flightData.Sessions.ToList();
                if (flights.Count == 0)
                {
                    return pageVm;
                }

                // Without the Sessions file no rows are built, even when flights are pending.
                if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.Sessions.ToString()))
                {
                    List<SessionViewModel> sessions = PlanningHelper.GetAllSessions();
                    if (sessions != null && sessions.Count > 0)
                    {
                        foreach (Flight flight in flights)
                        {
                            SessionViewModel session = new SessionViewModel();
                            int sessionId = flight.SessionId;
                            int flightId = flight.FlightId;
                            if (flight.IsFlight)
                            {
                                session = sessions.Where(o => o.FlightId == flightId).FirstOrDefault();
                            }
                            else
                            {
                                session = sessions.Where(o => o.SessionId == sessionId).FirstOrDefault();
                            }

                            if (session != null)
                            {
                                FlightSynchronizationViewModel flightSync = new FlightSynchronizationViewModel
                                {
                                    FlightId = flight.FlightId,
                                    SessionId = session.SessionId,
                                    IsFlight = flight.IsFlight,
                                    CourseCode = session.CourseCode,
                                    CourseTypeFamilyCode = session.CourseTypeFamily,
                                    TeachingUnitCode = session.TU,
                                    StartDateTime = flight.DatetimeStart,
                                    EndDateTime = flight.DatetimeEnd,
                                    Equipments = session.Equipments,
                                    Trainees = session.Trainees?.Select(o => new TraineeViewModel { FirstName = o.FirstName, LastName = o.LastName }).ToList(),
                                    Instructors = session.Instructors?.Select(o => new InstructorViewModel { FirstName = o.FirstName, LastName = o.LastName }).ToList(),
                                    HasError = flight.HasError
                                };

                                // For real flights, the row's equipment list is cleared and set to
                                // the flight's own resource code.
                                if (flightSync.IsFlight)
                                {
                                    flightSync.Equipments.Clear();
                                    flightSync.Equipments.Add(flight.PhysicalResourceCode);
                                }

                                // Only one message is shown per flight, in this order of
                                // precedence: cancellation, records, block times, equipment, then
                                // error. For example, a flight with both block off and equipment
                                // pending shows the block message.
                                if (flight.CancellationReasonSaveStatus == (int)Constants.FlightSaveStatus.SavedLocally)
                                {
                                    flightSync.Message = "The flight cancellation is saved in mobile device not yet sent to MyTeam.";
                                }
                                else if (flight.FlightHourRecordSaveStatus == (int)Constants.FlightSaveStatus.SavedLocally)
                                {
                                    flightSync.Message = "The flight hour record / debriefing is saved in mobile device not yet sent to MyTeam.";
                                }
                                else if (flight.BlockOffSaveStatus == (int)Constants.FlightSaveStatus.SavedLocally || flight.BlockOnSaveStatus == (int)Constants.FlightSaveStatus.SavedLocally)
                                {
                                    flightSync.Message = "The block off / block on is saved in mobile device not yet sent to MyTeam.";
                                }
                                else if (flight.PhysicalResourceSaveStatus == (int)Constants.FlightSaveStatus.SavedLocally)
                                {
                                    flightSync.Message = "The equipment is saved in mobile device not yet sent to MyTeam.";
                                }
                                else if (flight.HasError)
                                {
                                    flightSync.Message = "An error occurred while saving.";
                                }
                                else
                                {
                                    flightSync.Message = string.Empty;
                                }

                                pageVm.FhrsToSynchronize.Add(flightSync);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<string>("An error occured while trying to read the flight hour record / debriefing. Please try later.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                });
            }
            return pageVm;
        }

        /// <summary>
        /// Creates the server-side flight object for a simulator session and writes the returned id
        /// into session.Flight.Id and session.FlightId. The equipment sent is the first of the
        /// session's equipments when HasEquipment is true, or an empty string otherwise. Every
        /// failure is reported, shown to the user and rethrown.
        /// </summary>
        public static async Task CreateFlightObjectForSimu(SessionViewModel session)
        {
            int flightId = 0;
            try
            {
                FlightStartEndTimeWriteModel writeModel = new FlightStartEndTimeWriteModel
                {
                    TrainingCenterCode = session.TcCode,
                    SessionId = session.SessionId,
                    LocationStart = session.LocationStart,
                    LocationEnd = session.LocationEnd,
                    PhysicalResourceCode = session.HasEquipment ? session.Equipments.FirstOrDefault() : string.Empty
                };
                string json = JsonConvert.SerializeObject(writeModel);
                var response = await RequestHelper.PostAsync(BackendHelper.UrlWebServiceCreateFlightObjectForSimu, json);
                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    MctResponseHttpModel<int> result = JsonConvert.DeserializeObject<MctResponseHttpModel<int>>(content);
                    switch (result.ResponseType)
                    {
                        case Enums.MctResponseTypeEnum.Success:
                            flightId = result.Data;
                            session.Flight.Id = flightId;
                            session.FlightId = flightId;
                            break;
                        case Enums.MctResponseTypeEnum.TokenExpired:
                            try
                            {
                                LoginResult loginResult = await SubscriptionHelper.Login(null, null, true);
                                if (loginResult != null && loginResult.IsOk)
                                {
                                    // After a re-login the method calls itself with the same
                                    // session. That call writes its result onto the session, so
                                    // nothing needs to be returned.
                                    await CreateFlightObjectForSimu(session);
                                }
                            }
                            catch (Exception loginEx)
                            {
                                throw new Exception(loginEx.Message, loginEx);
                            }
                            break;
                        case Enums.MctResponseTypeEnum.Error:
                            throw new Exception("An error occured, please try again or contact support.");
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<string>("An error occured, please try again or contact support.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                });
                throw new Exception(ex.Message, ex);
            }

            // A zero id after the call, for example when a non-success HTTP status skipped the
            // switch, is thrown as a failure. This means SaveFlightHourRecords never sends records
            // marked with flight id 0.
            if (session.Flight.Id == 0)
            {
                Exception noFlightException = new Exception("An error occured, please try again or contact support.");
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(noFlightException, false);
                throw noFlightException;
            }
        }

        /// <summary>
        /// Stores a block off or block on time locally, then posts it. The flight is marked
        /// SavedLocally and its flags are updated before any network step, so the change is kept
        /// offline and picked up again by SaveFlightToBeSynchronizedToMyTeam. Without a
        /// subscription or network it returns without throwing; server errors are reported, shown
        /// when showMessage is true, and rethrown.
        /// </summary>
        public static async Task SaveFlightBlockOnOff(SessionViewModel session, Enums.BlockType blockType, bool showMessage = true)
        {
            try
            {
                // Editability is recomputed: the flight is editable only while it is not validated
                // and the app version is not obsolete.
                session.Flight.IsEditable = !session.Flight.Validate && !VersionHelper.IsObsoleteVersion;
                session.Flight.IsFlightPlanned = false;
                switch (blockType)
                {
                    case Enums.BlockType.BlockOn:
                        session.Flight.BlockOnSaveStatus = Constants.FlightSaveStatus.SavedLocally;
                        // Block on means landed: started is cleared and landed is set. Block off
                        // sets started only when the flight has not landed yet, so sending an
                        // older block off after a block on leaves started false.
                        session.Flight.IsFlightStarted = false;
                        session.Flight.IsFlightLanded = true;
                        break;
                    case Enums.BlockType.BlockOff:
                        session.Flight.BlockOffSaveStatus = Constants.FlightSaveStatus.SavedLocally;
                        if (!session.Flight.IsFlightLanded)
                        {
                            session.Flight.IsFlightStarted = true;
                        }
                        break;
                }
                // The change is written to both the Flights file and the planning sessions before
                // the network is tried.
                AddOrUpdateLocalData(session, false);
                PlanningHelper.UpdateLocalDataSession(session);

                if (!SubscriptionHelper.DeviceHasActiveSubscriptions())
                {
                    if (showMessage)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send<string>("You don't have any active subscriptions.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        });
                    }
                    session.IsBusy = false;
                    return;
                }

                bool hasNetwork = await BackendHelper.IsReachable(null, true, true);
                // Connectivity is broadcast as the string "True" or "False", produced by
                // bool.ToString.
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<string>(hasNetwork.ToString(), Enums.MessagingCenterKey.NetworkConnectivityChanged.ToString());
                });
                // The offline return happens before IsBusy is set and leaves the status
                // SavedLocally.
                if (!hasNetwork)
                {
                    return;
                }

                session.IsBusy = true;
                FlightBlockOnOffWriteModel writeModel = new FlightBlockOnOffWriteModel
                {
                    TrainingCenterCode = session.TcCode,
                    FlightId = session.FlightId,
                    DateTime = blockType == Enums.BlockType.BlockOff ? session.Flight.DateTimeStart : session.Flight.DateTimeEnd,
                    BlockOnOff = blockType.GetStringValue()
                };
                string json = JsonConvert.SerializeObject(writeModel);
                var response = await RequestHelper.PostAsync(BackendHelper.UrlWebServiceSaveFlightBlockOnOff, json);
                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    MctResponseHttpModel<bool> result = JsonConvert.DeserializeObject<MctResponseHttpModel<bool>>(content);
                    switch (result.ResponseType)
                    {
                        case Enums.MctResponseTypeEnum.Success:
                            // Only a true Data value counts as saved. Success with false leaves
                            // the status SavedLocally, but IsBusy is still cleared and the session
                            // is still updated.
                            if (result.Data)
                            {
                                switch (blockType)
                                {
                                    case Enums.BlockType.BlockOn:
                                        session.Flight.BlockOnSaveStatus = Constants.FlightSaveStatus.SavedInDatabase;
                                        break;
                                    case Enums.BlockType.BlockOff:
                                        session.Flight.BlockOffSaveStatus = Constants.FlightSaveStatus.SavedInDatabase;
                                        break;
                                }
                                AddOrUpdateLocalData(session, false);
                            }
                            session.IsBusy = false;
                            PlanningHelper.UpdateLocalDataSession(session);
                            break;
                        case Enums.MctResponseTypeEnum.TokenExpired:
                            try
                            {
                                LoginResult loginResult = await SubscriptionHelper.Login(null, null, true);
                                if (loginResult != null && loginResult.IsOk)
                                {
                                    // The retry after re-login always passes showMessage true,
                                    // whatever the caller passed.
                                    await SaveFlightBlockOnOff(session, blockType, true);
                                }
                            }
                            catch (Exception loginEx)
                            {
                                throw new Exception(loginEx.Message, loginEx);
                            }
                            break;
                        case Enums.MctResponseTypeEnum.Error:
                            throw new Exception("An error occured, please try again or contact support.");
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                if (showMessage)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send<string>("An error occured, please try again or contact support.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    });
                }
                session.IsBusy = false;
                throw new Exception(ex.Message, ex);
            }
            session.IsBusy = false;
        }

        /// <summary>
        /// Saves a flight's equipment. It first updates the local session found by flight id
        /// (Equipments, resource code, status SavedLocally) and its Flights entry, then posts to
        /// the server. It returns true only when the server answers Success with Data true; the
        /// status then becomes SavedInDatabase and both files are written again. Expects the
        /// Sessions file to hold a session with this flight id.
        /// </summary>
        public static async Task<bool> SavePhysicalResourceFhr(int flightId, string physicalResourceCode, string trainingCenterCode, bool showMessage = true)
        {
            bool isSaveOk = false;
            SessionViewModel localSession = GetSessionInLocalFileWithFlightId(flightId);
            localSession.Equipments = new List<string> { physicalResourceCode };
            localSession.Flight.PhysicalResourceCode = physicalResourceCode;
            localSession.Flight.PhysicalResourceSaveStatus = Constants.FlightSaveStatus.SavedLocally;
            SaveUpdatedFlightInLocalFile(localSession);
            try
            {
                if (!SubscriptionHelper.DeviceHasActiveSubscriptions())
                {
                    if (showMessage)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send<string>("You don't have any active subscriptions.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        });
                    }
                    // The early returns keep the SavedLocally status, so a later sync sends the
                    // equipment again.
                    return isSaveOk;
                }

                bool hasNetwork = await BackendHelper.IsReachable(null, true, true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<string>(hasNetwork.ToString(), Enums.MessagingCenterKey.NetworkConnectivityChanged.ToString());
                });
                if (!hasNetwork)
                {
                    return isSaveOk;
                }

                PhysicalResourceFhrWriteModel writeModel = new PhysicalResourceFhrWriteModel
                {
                    TrainingCenterCode = trainingCenterCode,
                    PhysicalResourceCode = physicalResourceCode,
                    FlightId = flightId
                };
                string json = JsonConvert.SerializeObject(writeModel);
                var response = await RequestHelper.PostAsync(BackendHelper.UrlWebServiceSavePhysicalResourceFhr, json);
                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    MctResponseHttpModel<bool> result = JsonConvert.DeserializeObject<MctResponseHttpModel<bool>>(content);
                    switch (result.ResponseType)
                    {
                        case Enums.MctResponseTypeEnum.Success:
                            if (result.Data)
                            {
                                isSaveOk = true;
                            }
                            break;
                        case Enums.MctResponseTypeEnum.TokenExpired:
                            try
                            {
                                if (SubscriptionHelper.Login(null, null, true).Result.IsOk)
                                {
                                    isSaveOk = await SavePhysicalResourceFhr(flightId, physicalResourceCode, trainingCenterCode, true);
                                }
                            }
                            catch (Exception loginEx)
                            {
                                throw new Exception(loginEx.Message, loginEx);
                            }
                            break;
                        case Enums.MctResponseTypeEnum.Error:
                            throw new Exception("An error occured, please try again or contact support.");
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                if (showMessage)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send<string>("An error occured, please try again or contact support.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    });
                }
                throw new Exception(ex.Message, ex);
            }

            if (isSaveOk)
            {
                localSession.Flight.PhysicalResourceSaveStatus = Constants.FlightSaveStatus.SavedInDatabase;
            }
            // After a completed request the session is saved again, storing either SavedInDatabase
            // or the unchanged SavedLocally status.
            SaveUpdatedFlightInLocalFile(localSession);
            return isSaveOk;
        }

        /// <summary>
        /// Follows the same local-first steps as SavePhysicalResourceFhr, for a cancellation. The
        /// session is flagged as cancelled and no longer planned, the reason and date are stored
        /// with status SavedLocally, and then they are sent. The training center code comes from
        /// the stored session. Returns true only on Success with Data true.
        /// </summary>
        public static async Task<bool> SaveFlightCancellationReason(int flightId, int flightCancellationReasonLabelId, DateTime flightCancellationDate, bool showMessage = true)
        {
            bool isSaveOk = false;
            SessionViewModel localSession = GetSessionInLocalFileWithFlightId(flightId);
            localSession.Flight.FlightCancellationReasonLabelId = flightCancellationReasonLabelId;
            localSession.Flight.FlightCancellationDate = flightCancellationDate;
            localSession.Flight.CancellationReasonSaveStatus = Constants.FlightSaveStatus.SavedLocally;
            localSession.Flight.IsFlightPlanned = false;
            localSession.IsFlightCancelled = true;
            SaveUpdatedFlightInLocalFile(localSession);
            try
            {
                if (!SubscriptionHelper.DeviceHasActiveSubscriptions())
                {
                    if (showMessage)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send<string>("You don't have any active subscriptions.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        });
                    }
                    return isSaveOk;
                }

                bool hasNetwork = await BackendHelper.IsReachable(null, true, true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<string>(hasNetwork.ToString(), Enums.MessagingCenterKey.NetworkConnectivityChanged.ToString());
                });
                if (!hasNetwork)
                {
                    return isSaveOk;
                }

                FlightCancellationReasonWriteModel writeModel = new FlightCancellationReasonWriteModel
                {
                    TrainingCenterCode = localSession.TcCode,
                    FlightCancellationReasonLabelId = flightCancellationReasonLabelId,
                    FlightCancellationDate = flightCancellationDate,
                    FlightId = flightId
                };
                string json = JsonConvert.SerializeObject(writeModel);
                var response = await RequestHelper.PostAsync(BackendHelper.UrlWebServiceSaveFlightCancellation, json);
                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    MctResponseHttpModel<bool> result = JsonConvert.DeserializeObject<MctResponseHttpModel<bool>>(content);
                    switch (result.ResponseType)
                    {
                        case Enums.MctResponseTypeEnum.Success:
                            if (result.Data)
                            {
                                isSaveOk = true;
                            }
                            break;
                        case Enums.MctResponseTypeEnum.TokenExpired:
                            try
                            {
                                if (SubscriptionHelper.Login(null, null, true).Result.IsOk)
                                {
                                    isSaveOk = await SaveFlightCancellationReason(flightId, flightCancellationReasonLabelId, flightCancellationDate, true);
                                }
                            }
                            catch (Exception loginEx)
                            {
                                throw new Exception(loginEx.Message, loginEx);
                            }
                            break;
                        case Enums.MctResponseTypeEnum.Error:
                            throw new Exception("An error occured, please try again or contact support.");
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                if (showMessage)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send<string>("An error occured, please try again or contact support.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                    });
                }
                throw new Exception(ex.Message, ex);
            }

            if (isSaveOk)
            {
                localSession.Flight.CancellationReasonSaveStatus = Constants.FlightSaveStatus.SavedInDatabase;
            }
            SaveUpdatedFlightInLocalFile(localSession);
            return isSaveOk;
        }

        // Method to remove saved entries & fhrs that have not been used on some fhrs
        private static void RemoveSavedEntriesAndFhrsLocal(FlightViewModel flightVm)
        {
            // Each draft file is handled only if it exists, so a device that never saved drafts
            // does nothing here.
            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.FHRSavedEntries.ToString()))
            {
                RemoveSavedEntriesLocal(flightVm);
            }
            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.FHRs.ToString()))
            {
                RemoveFhrsLocal(flightVm);
            }
        }

        /// <summary>
        /// Drops every saved entry whose InternalParentGuid matches one of the flight's records,
        /// then rewrites the file. For example, with records whose parents are G1 and G2 and file
        /// entries G1 and G3, only G3 is kept. Entries with a null parent are dropped when any
        /// record also has a null parent. A null or empty list leaves the file untouched.
        /// </summary>
        private static void RemoveSavedEntriesLocal(FlightViewModel flightVm)
        {
            List<FhrSavedEntryViewModel> savedEntries = new List<FhrSavedEntryViewModel>();
            string json = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.FHRSavedEntries.ToString());
            savedEntries = JsonConvert.DeserializeObject<List<FhrSavedEntryViewModel>>(json);
            if (savedEntries != null && savedEntries.Count > 0)
            {
                List<Guid?> internalParentGuidList = flightVm.FlightHourRecords.Select(o => o.InternalParentGuid).ToList();
                savedEntries = savedEntries.Where(o => !internalParentGuidList.Contains(o.InternalParentGuid)).ToList();
                DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.FHRSavedEntries.ToString(), JsonConvert.SerializeObject(savedEntries));
            }
        }

        /// <summary>
        /// Applies the same InternalParentGuid filter to the FHRs draft file.
        /// </summary>
        private static void RemoveFhrsLocal(FlightViewModel flightVm)
        {
            List<FlightHourRecordViewModel> fhrs = new List<FlightHourRecordViewModel>();
            string json = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.FHRs.ToString());
            fhrs = JsonConvert.DeserializeObject<List<FlightHourRecordViewModel>>(json);
            if (fhrs != null && fhrs.Count > 0)
            {
                List<Guid?> internalParentGuidList = flightVm.FlightHourRecords.Select(o => o.InternalParentGuid).ToList();
                fhrs = fhrs.Where(o => !internalParentGuidList.Contains(o.InternalParentGuid)).ToList();
                DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.FHRs.ToString(), JsonConvert.SerializeObject(fhrs));
            }
        }

        /// <summary>
        /// Maps to the stored instructor shape: id, code, names and photo flag only.
        /// </summary>
        private static InstructorInformation GetInstructorFromInstructorViewModel(InstructorViewModel data)
        {
            return new InstructorInformation
            {
                Id = data.Id,
                Code = data.Code,
                FirstName = data.FirstName,
                LastName = data.LastName,
                IsPhoto = data.IsPhoto
            };
        }

        /// <summary>
        /// The view model Id becomes TraineeId, which is the key that SaveFlightLocal and
        /// FormatResultToFlightPageViewModel match trainees on.
        /// </summary>
        private static TraineeInformation GetTraineeFromTraineeViewModel(TraineeViewModel data)
        {
            return new TraineeInformation
            {
                TraineeId = data.Id,
                FirstName = data.FirstName,
                LastName = data.LastName,
                IsPhoto = data.IsPhoto
            };
        }

        /// <summary>
        /// Converts the session's flight into the storage model written to the Flights file. Save
        /// statuses are stored as integers and the course id comes from CourseRealId. A null record
        /// list stays null. Every mission must have a SelectedStatus, whose Id (0 when null) and
        /// Code are stored; a null FhrInternalGuid is stored as the default Guid value.
        /// </summary>
        private static Flight GetFlightFromFlightViewModel(SessionViewModel session)
        {
            Flight flight = new Flight
            {
                FlightId = session.Flight.Id,
                DatetimeStart = session.Flight.DateTimeStart,
                DatetimeEnd = session.Flight.DateTimeEnd,
                SessionId = session.Flight.SessionId,
                SubscribedInstructorId = session.Flight.SubscribedInstructorId,
                IsFlight = session.Flight.IsFlight,
                RowVerStr = session.Flight.RowVerStr,
                Validate = session.Flight.Validate,
                HasError = session.Flight.HasError,
                CourseId = session.CourseRealId,
                BlockOffSaveStatus = (int)session.Flight.BlockOffSaveStatus,
                BlockOnSaveStatus = (int)session.Flight.BlockOnSaveStatus,
                FlightHourRecordSaveStatus = (int)session.Flight.FlightHourRecordSaveStatus,
                PhysicalResourceSaveStatus = (int)session.Flight.PhysicalResourceSaveStatus,
                CancellationReasonSaveStatus = (int)session.Flight.CancellationReasonSaveStatus,
                HasPendingChanges = session.Flight.HasPendingChanges,
                IsFlightPlanned = session.Flight.IsFlightPlanned,
                IsFlightStarted = session.Flight.IsFlightStarted,
                IsFlightLanded = session.Flight.IsFlightLanded,
                PhysicalResourceCode = session.Flight.PhysicalResourceCode,
                FlightCancellationReasonLabelId = session.Flight.FlightCancellationReasonLabelId,
                FlightCancellationDate = session.Flight.FlightCancellationDate,
                FlightFHRComment = session.Flight.FlightFHRComment,
                FlightHourRecord = session.Flight.FlightHourRecords?.Select(o => new FlightHourRecord
                {
                    Id = o.Id,
                    FlightId = o.FlightId,
                    PhysicalResourceId = o.PhysicalResourceId,
                    FFSSessionDuration = o.FFSSessionDuration,
                    TraineeId = o.TraineeId,
                    InstructorId = o.InstructorId,
                    LocationStart = o.LocationStart,
                    LocationEnd = o.LocationEnd,
                    AirportFromId = o.AirportFromId,
                    AirportToId = o.AirportToId,
                    DatetimeStart = o.DatetimeStart,
                    DatetimeEnd = o.DatetimeEnd,
                    IsInstructorPilot = o.IsInstructorPilot,
                    TraineeRoleId = o.TraineeRoleId,
                    TraineeRoleCode = o.TraineeRoleCode,
                    InstructorRoleId = o.InstructorRoleId,
                    InstructorRoleCode = o.InstructorRoleCode,
                    PicName = o.PicName,
                    NumberOfTakeOffDay = o.NumberOfTakeOffDay,
                    NumberOfTakeOffNight = o.NumberOfTakeOffNight,
                    NumberOfLandingDay = o.NumberOfLandingDay,
                    NumberOfLandingNight = o.NumberOfLandingNight,
                    NumberOfApproach2dDay = o.NumberOfApproach2dDay,
                    NumberOfApproach2dNight = o.NumberOfApproach2dNight,
                    NumberOfApproach3dDay = o.NumberOfApproach3dDay,
                    NumberOfApproach3dNight = o.NumberOfApproach3dNight,
                    NumberOfApproachCatIIDay = o.NumberOfApproachCatIIDay,
                    NumberOfApproachCatIINight = o.NumberOfApproachCatIINight,
                    NumberOfApproachCatIIIDay = o.NumberOfApproachCatIIIDay,
                    NumberOfApproachCatIIINight = o.NumberOfApproachCatIIINight,
                    NightDuration = o.NightDuration,
                    XcountryDuration = o.XcountryDuration,
                    IfrDuration = o.IfrDuration,
                    SeDuration = o.SeDuration,
                    MeDuration = o.MeDuration,
                    PfDuration = o.PfDuration,
                    PmDuration = o.PmDuration,
                    TotalFlightDuration = o.TotalFlightDuration,
                    Comment = o.Comment,
                    InternalParentGuid = o.InternalParentGuid,
                    InternalGuid = o.InternalGuid,
                    RowVerStr = o.RowVerStr,
                    IsModified = o.IsModified,
                    ToBeDeleted = o.ToBeDeleted,
                    MissionValues = o.Missions?.Select(p => new MissionValue
                    {
                        FhrInternalGuid = p.FhrInternalGuid.GetValueOrDefault(),
                        SessionId = p.SessionId,
                        MissionStatusId = p.SelectedStatus.Id.GetValueOrDefault(),
                        BeginDate = p.FromDate,
                        EndDate = p.ToDate,
                        MissionStatusCode = p.SelectedStatus.Code,
                        TU = p.TeachingUnit
                    }).ToList()
                }).ToList()
            };
            return flight;
        }

        // Method to get Flight View Model from flight parameter
        private static FlightViewModel GetFlightViewModelFromFlight(Flight data)
        {
            // Does the reverse of GetFlightFromFlightViewModel and is used when syncing from the
            // file. A mission's status goes into SelectedStatus (Id and Code), not Status. Save
            // statuses, course id and the planned, started and landed flags are not copied back,
            // so they keep the view model's defaults.
            FlightViewModel flightVm = new FlightViewModel
            {
                Id = data.FlightId,
                DateTimeStart = data.DatetimeStart,
                DateTimeEnd = data.DatetimeEnd,
                SessionId = data.SessionId,
                SubscribedInstructorId = data.SubscribedInstructorId,
                IsFlight = data.IsFlight,
                RowVerStr = data.RowVerStr,
                Validate = data.Validate,
                HasError = data.HasError,
                PhysicalResourceCode = data.PhysicalResourceCode,
                FlightCancellationReasonLabelId = data.FlightCancellationReasonLabelId,
                FlightCancellationDate = data.FlightCancellationDate,
                FlightFHRComment = data.FlightFHRComment,
                FlightHourRecords = data.FlightHourRecord?.Select(o => new FlightHourRecordViewModel
                {
                    Id = o.Id,
                    FlightId = o.FlightId,
                    PhysicalResourceId = o.PhysicalResourceId,
                    FFSSessionDuration = o.FFSSessionDuration,
                    TraineeId = o.TraineeId,
                    InstructorId = o.InstructorId,
                    LocationStart = o.LocationStart,
                    LocationEnd = o.LocationEnd,
                    AirportFromId = o.AirportFromId,
                    AirportToId = o.AirportToId,
                    DatetimeStart = o.DatetimeStart,
                    DatetimeEnd = o.DatetimeEnd,
                    IsInstructorPilot = o.IsInstructorPilot,
                    TraineeRoleId = o.TraineeRoleId,
                    TraineeRoleCode = o.TraineeRoleCode,
                    InstructorRoleId = o.InstructorRoleId,
                    InstructorRoleCode = o.InstructorRoleCode,
                    PicName = o.PicName,
                    NumberOfTakeOffDay = o.NumberOfTakeOffDay,
                    NumberOfTakeOffNight = o.NumberOfTakeOffNight,
                    NumberOfLandingDay = o.NumberOfLandingDay,
                    NumberOfLandingNight = o.NumberOfLandingNight,
                    NumberOfApproach2dDay = o.NumberOfApproach2dDay,
                    NumberOfApproach2dNight = o.NumberOfApproach2dNight,
                    NumberOfApproach3dDay = o.NumberOfApproach3dDay,
                    NumberOfApproach3dNight = o.NumberOfApproach3dNight,
                    NumberOfApproachCatIIDay = o.NumberOfApproachCatIIDay,
                    NumberOfApproachCatIINight = o.NumberOfApproachCatIINight,
                    NumberOfApproachCatIIIDay = o.NumberOfApproachCatIIIDay,
                    NumberOfApproachCatIIINight = o.NumberOfApproachCatIIINight,
                    NightDuration = o.NightDuration,
                    XcountryDuration = o.XcountryDuration,
                    IfrDuration = o.IfrDuration,
                    SeDuration = o.SeDuration,
                    MeDuration = o.MeDuration,
                    PfDuration = o.PfDuration,
                    PmDuration = o.PmDuration,
                    TotalFlightDuration = o.TotalFlightDuration,
                    Comment = o.Comment,
                    InternalParentGuid = o.InternalParentGuid,
                    InternalGuid = o.InternalGuid,
                    RowVerStr = o.RowVerStr,
                    IsModified = o.IsModified,
                    ToBeDeleted = o.ToBeDeleted,
                    Missions = o.MissionValues?.Select(p => new FlightMissionViewModel
                    {
                        FhrInternalGuid = p.FhrInternalGuid,
                        SessionId = p.SessionId,
                        SelectedStatus = new EntityLightViewModel { Id = p.MissionStatusId, Code = p.MissionStatusCode },
                        FromDate = p.BeginDate,
                        ToDate = p.EndDate,
                        TeachingUnit = p.TU
                    }).ToList()
                }).ToList()
            };
            return flightVm;
        }

        /// <summary>
        /// Replaces or appends the session's flight in the Flights file with a fresh conversion of
        /// the view model, adding any instructors and trainees not yet stored. For real flights it
        /// then copies the save statuses and Validate into the stored planning session. Flights are
        /// found by FlightId for real flights and by SessionId for simulator sessions.
        /// </summary>
        public static void SaveFlightLocal(SessionViewModel session)
        {
            FlightHttpModel flightData = GetFlightLocalData();
            Flight flight;
            InstructorInformation instructor;
            TraineeInformation trainee;
            List<int> instructorIds = new List<int>();
            List<int> traineeIds = new List<int>();
            if (session.Flight.IsFlight)
            {
                flight = flightData.Sessions?.FirstOrDefault(f => f.FlightId == session.Flight.Id);
            }
            else
            {
                flight = flightData.Sessions?.FirstOrDefault(f => f.SessionId == session.Flight.SessionId);
            }

            // The index is taken before flight is replaced by the converted one. A flight not
            // found gives -1, and the converted flight is then appended.
            int index = flightData.Sessions == null ? -1 : flightData.Sessions.IndexOf(flight);
            flight = GetFlightFromFlightViewModel(session);
            List<InstructorViewModel> instructors = session.Instructors;
            List<TraineeViewModel> trainees = session.Trainees;

            // Ids already stored are collected so each person is added once. Existing entries are
            // not updated, so a trainee whose name changed keeps the stored name.
            if (flightData.Instructors != null && flightData.Instructors.Count > 0)
            {
                instructorIds = flightData.Instructors.Select(o => o.Id).ToList();
            }
            else
            {
                flightData.Instructors = new List<InstructorInformation>();
            }

            if (flightData.Trainees != null && flightData.Trainees.Count > 0)
            {
                traineeIds = flightData.Trainees.Select(o => o.TraineeId).ToList();
            }
            else
            {
                flightData.Trainees = new List<TraineeInformation>();
            }

            // session.Instructors and session.Trainees must be non-null lists.
            foreach (InstructorViewModel instructorVm in instructors)
            {
                if (!instructorIds.Contains(instructorVm.Id))
                {
                    instructor = GetInstructorFromInstructorViewModel(instructorVm);
                    flightData.Instructors.Add(instructor);
                }
            }

            foreach (TraineeViewModel traineeVm in trainees)
            {
                if (!traineeIds.Contains(traineeVm.Id))
                {
                    trainee = GetTraineeFromTraineeViewModel(traineeVm);
                    flightData.Trainees.Add(trainee);
                }
            }

            if (index == -1)
            {
                flightData.Sessions = flightData.Sessions ?? new List<Flight>();
                flightData.Sessions.Add(flight);
            }
            else
            {
                flightData.Sessions[index] = flight;
            }

            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Flights.ToString(), JsonConvert.SerializeObject(new FlightHttpModel()));
            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Flights.ToString(), JsonConvert.SerializeObject(flightData));

            List<SessionViewModel> sessions = PlanningHelper.GetAllSessions();
            SessionViewModel localSession = new SessionViewModel();
            if (session.IsFlight)
            {
                localSession = sessions.FirstOrDefault(o => o.FlightId == session.FlightId);
            }
            else
            {
                localSession = sessions.FirstOrDefault(o => o.SessionId == session.SessionId);
            }

            // Only real flights update the Sessions file, and IsEditable is forced to false there;
            // for a simulator session the stored planning session is left as it is.
            if (localSession != null && localSession.Flight != null && localSession.Flight.IsFlight)
            {
                localSession.Flight.IsEditable = false;
                localSession.Flight.BlockOffSaveStatus = session.Flight.BlockOffSaveStatus;
                localSession.Flight.BlockOnSaveStatus = session.Flight.BlockOnSaveStatus;
                localSession.Flight.PhysicalResourceSaveStatus = session.Flight.PhysicalResourceSaveStatus;
                localSession.Flight.FlightHourRecordSaveStatus = session.Flight.FlightHourRecordSaveStatus;
                localSession.Flight.Validate = session.Flight.Validate;
                int sessionIndex = sessions.IndexOf(localSession);
                if (sessionIndex != -1)
                {
                    sessions[sessionIndex] = localSession;
                    DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Sessions.ToString(), JsonConvert.SerializeObject(sessions));
                }
            }
        }

        /// <summary>
        /// Resets the record being edited to a blank one dated at midnight of the flight's start
        /// and end days, with all counters and the night, cross-country and IFR durations at zero.
        /// For example, a flight from 14:10 to 15:40 on one day gives a start and end both at 00:00
        /// of that day.
        /// </summary>
        public static void InitializeSelectedFhr(FlightHourRecordPageViewModel pageVm, bool isEditable = false, bool initWithFirstSavedEntries = false)
        {
            FlightHourRecordViewModel selectedFhr = new FlightHourRecordViewModel
            {
                DatetimeStart = pageVm.Session.Flight.DateTimeStart.Date,
                DatetimeEnd = pageVm.Session.Flight.DateTimeEnd.Date,
                NumberOfTakeOffDay = 0,
                NumberOfTakeOffNight = 0,
                NumberOfLandingDay = 0,
                NumberOfLandingNight = 0,
                NumberOfApproach2dDay = 0,
                NumberOfApproach2dNight = 0,
                NumberOfApproach3dDay = 0,
                NumberOfApproach3dNight = 0,
                NumberOfApproachCatIIDay = 0,
                NumberOfApproachCatIINight = 0,
                NumberOfApproachCatIIIDay = 0,
                NumberOfApproachCatIIINight = 0,
                NightDuration = TimeSpan.Zero,
                XcountryDuration = TimeSpan.Zero,
                IfrDuration = TimeSpan.Zero
            };

            // For flights, editable mode preselects the session's airports; read-only mode shows
            // an empty airport with Id 0 in both pickers.
            if (pageVm.Session.IsFlight)
            {
                if (isEditable)
                {
                    pageVm.Session.SelectedAirportFrom = pageVm.Session.AirportFrom;
                    pageVm.Session.SelectedAirportTo = pageVm.Session.AirportTo;
                }
                else
                {
                    AirportViewModel emptyAirport = new AirportViewModel { Id = 0, Code = "", Name = "" };
                    pageVm.Session.SelectedAirportFrom = emptyAirport;
                    pageVm.Session.SelectedAirportTo = emptyAirport;
                }
            }

            // With initWithFirstSavedEntries, the blank record is replaced by the record whose Id
            // equals the first saved entry's Id; FirstOrDefault gives null when no record matches.
            if (initWithFirstSavedEntries)
            {
                if (pageVm?.Session?.Flight?.FhrSavedEntries != null && pageVm.Session.Flight.FhrSavedEntries.Any())
                {
                    FhrSavedEntryViewModel firstSavedFhr = pageVm.Session.Flight.FhrSavedEntries.FirstOrDefault();
                    selectedFhr = pageVm.Session.Flight.FlightHourRecords.FirstOrDefault(o => o.Id == firstSavedFhr.Id);
                }
            }

            if (isEditable)
            {
                selectedFhr.IsEditable = true;
            }

            pageVm.Session.Flight.SelectedFlightHourRecord = selectedFhr;
            // Every pilot's role is reset: passenger trainees get role Id 6 and everyone else role
            // Id 0, both looked up in the pilot's TraineeFhrAllRoles. The role is null when that
            // list is null or has no such id.
            foreach (PilotViewModel pilot in pageVm.Session.Pilots)
            {
                if (pilot.IsTraineePax)
                {
                    pilot.SelectedTraineeFhrRole = pilot.TraineeFhrAllRoles?.Where(o => o.Id == 6).FirstOrDefault();
                }
                else
                {
                    pilot.SelectedTraineeFhrRole = pilot.TraineeFhrAllRoles?.Where(o => o.Id == 0).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Sets the same default roles as InitializeSelectedFhr for one trainee. Each placeholder
        /// object (6 "OBS", 0 "-") is replaced at once by the entry from TraineeFhrAllRoles, so the
        /// final value is that entry, or null.
        /// </summary>
        public static void InitTraineeRolePickers(PilotViewModel trainee)
        {
            if (trainee.IsTraineePax)
            {
                trainee.SelectedTraineeFhrRole = new TraineeRoleViewModel { Id = 6, Role = "OBS", IsRoleMulti = null };
                trainee.SelectedTraineeFhrRole = trainee.TraineeFhrAllRoles?.Where(o => o.Id == 6).FirstOrDefault();
                return;
            }
            trainee.SelectedTraineeFhrRole = new TraineeRoleViewModel { Id = 0, Role = "-", IsRoleMulti = null };
            trainee.SelectedTraineeFhrRole = trainee.TraineeFhrAllRoles?.Where(o => o.Id == 0).FirstOrDefault();
        }

        /// <summary>
        /// A null flight is ignored.
        /// </summary>
        public static void DisplayMissionBlock(FlightViewModel flightVm, bool show)
        {
            if (flightVm != null)
            {
                if (show)
                {
                    flightVm.DisplayMissionBlock = true;
                    return;
                }
                flightVm.DisplayMissionBlock = false;
            }
        }

        /// <summary>
        /// Sets editability on every trainee and instructor, their missions and the selected
        /// record. The value is isEditable, or true when not given, but is forced to false when the
        /// flight is not editable, or when the add-entry control is hidden and the save button is
        /// disabled. For example, isEditable true on a flight with IsEditable false still locks
        /// everything.
        /// </summary>
        public static void MakeFhrReadOnly(SessionViewModel sessionVM, bool? isEditable = null)
        {
            bool editable = isEditable ?? true;
            if (sessionVM?.Flight != null)
            {
                if ((!sessionVM.Flight.CanAddEntryVisible && !sessionVM.Flight.IsSaveEntryButtonEditable) || !sessionVM.Flight.IsEditable)
                {
                    editable = false;
                }
            }

            // sessionVM and its Trainees and Instructors lists must not be null, because they are
            // used here without checks.
            foreach (TraineeViewModel trainee in sessionVM.Trainees)
            {
                trainee.IsEditable = editable;
                trainee.Missions?.ForEach(o => o.IsEditable = editable);
            }
            foreach (InstructorViewModel instructor in sessionVM.Instructors)
            {
                instructor.IsEditable = editable;
                instructor.Missions?.ForEach(o => o.IsEditable = editable);
            }
            if (sessionVM.Flight != null && sessionVM.Flight.SelectedFlightHourRecord != null)
            {
                sessionVM.Flight.SelectedFlightHourRecord.IsEditable = editable;
            }
        }

        public static void SetSwitchButtonsEditableModel(FlightViewModel flight, bool isEditable)
        {
            if (isEditable)
            {
                flight.AreSwitchesEditable = true;
                return;
            }
            flight.AreSwitchesEditable = false;
        }

        /// <summary>
        /// Returns the first pilot whose selected role makes the record count for them: SPICA, DC
        /// or PIC in every case, CAPTAIN or FIRSTOFF only when PfPmSwitchToggle is false. Returns
        /// null when no pilot qualifies.
        /// </summary>
        public static PilotViewModel GetTraineeWithRightRoleForFhr(List<PilotViewModel> pilots)
        {
            return pilots.FirstOrDefault(o => o.SelectedTraineeFhrRole != null
                && ((o.SelectedTraineeFhrRole.Role == "CAPTAIN" && o.PfPmSwitchToggle == false)
                    || (o.SelectedTraineeFhrRole.Role == "FIRSTOFF" && o.PfPmSwitchToggle == false)
                    || o.SelectedTraineeFhrRole.Role == "SPICA"
                    || o.SelectedTraineeFhrRole.Role == "DC"
                    || o.SelectedTraineeFhrRole.Role == "PIC"));
        }

        /// <summary>
        /// Returns the first mission whose selected status is PC, C, CA or NS; missions with other
        /// codes or no selection are skipped.
        /// </summary>
        public static FlightMissionViewModel GetMissionWithRightStatus(List<FlightMissionViewModel> flightMissions)
        {
            return flightMissions.FirstOrDefault(o => o.SelectedStatus != null
                && (o.SelectedStatus.Code == "PC" || o.SelectedStatus.Code == "C" || o.SelectedStatus.Code == "CA" || o.SelectedStatus.Code == "NS"));
        }

        /// <summary>
        /// Unlike GetFlightsToSynchronize, keeps only flights with pending changes, so flights that
        /// only have HasError set are not included.
        /// </summary>
        public static FlightHttpModel GetFlightToSynchronize(bool excludeFlightInError = false)
        {
            FlightHttpModel flightData = GetFlightLocalData();
            if (flightData == null || flightData.Sessions == null)
            {
                return flightData;
            }
            List<Flight> flights = flightData.Sessions.Where(o => o.HasPendingChanges).ToList();
            flightData.Sessions = flights;
            return flightData;
        }

        /// <summary>
        /// Sends every flight with pending changes when the backend is reachable, optionally
        /// narrowed to one flight id, one session id or both. For each flight, it rebuilds the
        /// session from the planning list and the stored flight, then sends each part still
        /// SavedLocally in this order: cancellation, block off, block on, equipment, records. A
        /// failure on one flight shows a message and the loop goes on with the next.
        /// </summary>
        public static async Task SaveFlightToBeSynchronizedToMyTeam(int? sessionId = null, int? flightId = null)
        {
            bool isReachable = await BackendHelper.IsReachable(null, true, true);
            if (isReachable)
            {
                FlightHttpModel flightData = GetFlightToSynchronize(false);
                if (flightData == null || flightData.Sessions == null || flightData.Sessions.Count == 0)
                {
                    return;
                }

                // The id filters combine: flightId 7 with sessionId 12 keeps only flight 7 of
                // session 12.
                IEnumerable<Flight> flights = flightData.Sessions.Where(o => o.HasPendingChanges);
                if (flightId.HasValue)
                {
                    flights = flights.Where(o => o.FlightId == flightId);
                }
                if (sessionId.HasValue)
                {
                    flights = flights.Where(o => o.SessionId == sessionId);
                }

                List<Flight> flightsToSave = flights.ToList();
                List<SessionViewModel> listOfSession = PlanningHelper.GetAllSessions();
                foreach (Flight flight in flightsToSave)
                {
                    try
                    {
                        // Real flights are matched through the planning session's Flight.Id and
                        // simulator sessions through SessionId; a flight without a planning
                        // session is skipped.
                        SessionViewModel currentSessionWithFlight = new SessionViewModel();
                        if (flight.IsFlight)
                        {
                            currentSessionWithFlight = listOfSession.FirstOrDefault(o => o.Flight.Id == flight.FlightId);
                        }
                        else
                        {
                            currentSessionWithFlight = listOfSession.FirstOrDefault(o => o.SessionId == flight.SessionId);
                        }

                        if (currentSessionWithFlight != null)
                        {
                            Flight localFlight = new Flight();
                            // The file is read again for each flight, so writes made while syncing
                            // earlier flights are seen. The decisions below still use the statuses
                            // captured before the loop.
                            FlightHttpModel localData = GetFlightLocalData();
                            if (flight.IsFlight)
                            {
                                localFlight = localData.Sessions.Where(o => o.FlightId == flight.FlightId).FirstOrDefault();
                            }
                            else
                            {
                                localFlight = localData.Sessions.Where(o => o.SessionId == flight.SessionId).FirstOrDefault();
                            }

                            FlightViewModel flightVm = GetFlightViewModelFromFlight(localFlight);
                            if (flightVm != null)
                            {
                                currentSessionWithFlight.Flight = flightVm;
                                currentSessionWithFlight.SubscribedInstructorId = flightVm.SubscribedInstructorId;
                                currentSessionWithFlight.SessionId = flightVm.SessionId;
                            }

                            if (flight.CancellationReasonSaveStatus == (int)Constants.FlightSaveStatus.SavedLocally)
                            {
                                // The cancellation needs the stored label id and date to be set,
                                // because .Value throws otherwise and the per-flight catch turns
                                // that into a message. The planning page is told whether the
                                // cancellation reached the database.
                                bool cancellationSaved = await SaveFlightCancellationReason(currentSessionWithFlight.Flight.Id, currentSessionWithFlight.Flight.FlightCancellationReasonLabelId.Value, currentSessionWithFlight.Flight.FlightCancellationDate.Value, false);
                                MessagingCenter.Send<FlightPlanningRefreshModel>(new FlightPlanningRefreshModel { FlightId = currentSessionWithFlight.Flight.Id, SavedInDatabase = cancellationSaved }, Enums.MessagingCenterKey.RefreshFlightCancellationPlanning.ToString());
                            }
                            if (flight.BlockOffSaveStatus == (int)Constants.FlightSaveStatus.SavedLocally)
                            {
                                await SaveFlightBlockOnOff(currentSessionWithFlight, Enums.BlockType.BlockOff, false);
                            }
                            if (flight.BlockOnSaveStatus == (int)Constants.FlightSaveStatus.SavedLocally)
                            {
                                await SaveFlightBlockOnOff(currentSessionWithFlight, Enums.BlockType.BlockOn, false);
                            }
                            if (flight.PhysicalResourceSaveStatus == (int)Constants.FlightSaveStatus.SavedLocally)
                            {
                                // The equipment step passes showMessage true, unlike the other
                                // steps.
                                bool physicalResourceSaved = await SavePhysicalResourceFhr(currentSessionWithFlight.Flight.Id, currentSessionWithFlight.Flight.PhysicalResourceCode, currentSessionWithFlight.TcCode, true);
                                MessagingCenter.Send<PhysicalResourcePlanningRefreshModel>(new PhysicalResourcePlanningRefreshModel { FlightId = currentSessionWithFlight.Flight.Id, PhysicalResourceCode = currentSessionWithFlight.Flight.PhysicalResourceCode, SavedInDatabase = physicalResourceSaved }, Enums.MessagingCenterKey.RefreshPhysicalResourcePlanning.ToString());
                            }
                            if (flight.FlightHourRecordSaveStatus == (int)Constants.FlightSaveStatus.SavedLocally)
                            {
                                // Records go last, after block times and equipment.
                                // SaveFlightHourRecords does not throw, so a failure there never
                                // reaches the catch below.
                                await SaveFlightHourRecords(currentSessionWithFlight, false);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send<string>("An error occured while trying to save online the flight. Please try later.", Enums.MessagingCenterKey.ApplicationMessage.ToString());
                        });
                    }
                }
            }
        }

        // Get from MyTeam physical resources and flight cancellation reasons
        public static async Task GetAndStoreFlightGlobalInfosFromMyTeam(string trainingCenterCode)
        {
            // Posts the training center code and stores the answer through StoreFlightGlobalInfos
            // on response type 0; type 2 leads to a re-login and a full retry. A non-success HTTP
            // status does nothing. Every exception is reported and rethrown.
            try
            {
                EntityLightHttpModel request = new EntityLightHttpModel { Code = trainingCenterCode };
                string json = JsonConvert.SerializeObject(request);
                var response = await RequestHelper.PostAsync(BackendHelper.UrlWebServiceGetFlightGlobalInfos, json);
                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    MctApiResponse<FlightGlobalInfosHttpModel, int> result = new MctApiResponse<FlightGlobalInfosHttpModel, int>();
                    try
                    {
                        result = JsonConvert.DeserializeObject<MctApiResponse<FlightGlobalInfosHttpModel, int>>(content);
                    }
                    catch (Exception deserializeEx)
                    {
                        throw new Exception(deserializeEx.Message, deserializeEx);
                    }

                    switch (result.ResponseType)
                    {
                        case 0:
                            try
                            {
                                StoreFlightGlobalInfos(result.Data);
                            }
                            catch (Exception storeEx)
                            {
                                throw new Exception(storeEx.Message, storeEx);
                            }
                            break;
                        case 2:
                            try
                            {
                                if (SubscriptionHelper.Login(null, null, true).Result.IsOk)
                                {
                                    await GetAndStoreFlightGlobalInfosFromMyTeam(trainingCenterCode);
                                }
                            }
                            catch (Exception loginEx)
                            {
                                throw new Exception(loginEx.Message, loginEx);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                throw new Exception(ex.Message, ex);
            }
        }

        // Method to store flight global infos informations: physical resources and flight cancellation reasons in json file
        private static void StoreFlightGlobalInfos(FlightGlobalInfosHttpModel flightGlobalInfosHttpModel)
        {
            // Merges by training center: the resources of each center present in the answer
            // replace that center's stored resources, and other centers are kept. For example,
            // stored A:a1,a2 and B:b1 with answer A:a3 gives B:b1, A:a3. Cancellation reasons are
            // replaced as a whole when the answer has any. When no file exists, the answer is
            // written as it is, with null lists treated as empty.
            if (flightGlobalInfosHttpModel != null)
            {
                FlightGlobalInfosHttpModel localInfos = null;
                if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.FlightGlobalInfos.ToString()))
                {
                    string json = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.FlightGlobalInfos.ToString());
                    localInfos = JsonConvert.DeserializeObject<FlightGlobalInfosHttpModel>(json);
                    // Resources are merged only when the answer has some and the stored list is
                    // not null; an empty answer leaves the stored resources as they are.
                    if (flightGlobalInfosHttpModel.PhysicalResources != null && flightGlobalInfosHttpModel.PhysicalResources.Count > 0 && localInfos != null && localInfos.PhysicalResources != null)
                    {
                        if (localInfos.PhysicalResources.Count > 0)
                        {
                            List<string> tcCodes = flightGlobalInfosHttpModel.PhysicalResources.Select(p => p.TrainingCenterCode).Distinct().ToList();
                            if (tcCodes != null && tcCodes.Count > 0)
                            {
                                foreach (string tc in tcCodes)
                                {
                                    PhysicalResourceFhr existingResource = localInfos.PhysicalResources.Where(o => o.TrainingCenterCode == tc).FirstOrDefault();
                                    if (existingResource != null)
                                    {
                                        localInfos.PhysicalResources = localInfos.PhysicalResources.Where(o => o.TrainingCenterCode != tc).ToList();
                                    }
                                }
                            }
                        }
                        localInfos.PhysicalResources.AddRange(flightGlobalInfosHttpModel.PhysicalResources);
                    }

                    if (flightGlobalInfosHttpModel.FlightCancellationReasons != null && flightGlobalInfosHttpModel.FlightCancellationReasons.Count > 0 && localInfos != null)
                    {
                        localInfos.FlightCancellationReasons = new List<FlightCancellationReason>();
                        localInfos.FlightCancellationReasons.AddRange(flightGlobalInfosHttpModel.FlightCancellationReasons);
                    }
                }
                else
                {
                    localInfos = new FlightGlobalInfosHttpModel
                    {
                        PhysicalResources = new List<PhysicalResourceFhr>(),
                        FlightCancellationReasons = new List<FlightCancellationReason>()
                    };
                    localInfos.PhysicalResources.AddRange(flightGlobalInfosHttpModel.PhysicalResources ?? new List<PhysicalResourceFhr>());
                    localInfos.FlightCancellationReasons.AddRange(flightGlobalInfosHttpModel.FlightCancellationReasons ?? new List<FlightCancellationReason>());
                }
                DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.FlightGlobalInfos.ToString(), JsonConvert.SerializeObject(localInfos));
            }
        }

        // Check if there is some physical resources for this training center code
        public static bool ArePhysicalResourcesRelatedToTcCode(string trainingCenterCode)
        {
            // Returns true only when the stored global infos contain at least one resource for
            // this center code; returns false when the file does not exist or holds no resources.
            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.FlightGlobalInfos.ToString()))
            {
                string json = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.FlightGlobalInfos.ToString());
                FlightGlobalInfosHttpModel globalInfos = JsonConvert.DeserializeObject<FlightGlobalInfosHttpModel>(json);
                if (globalInfos == null || globalInfos.PhysicalResources == null || globalInfos.PhysicalResources.Count == 0)
                {
                    return false;
                }
                return globalInfos.PhysicalResources.Any(o => o.TrainingCenterCode == trainingCenterCode);
            }
            return false;
        }

        /// <summary>
        /// Get Physical Resources List from json file
        /// </summary>
        /// <returns>PhysicalResources List</returns>
        public static Task<DropDownPopupPageViewModel> GetPhysicalResourcesFhrList(string trainingCenterCode)
        {
            // Returns the center's resources sorted by Code, wrapped in an already completed task.
            // Returns null when the file does not exist or has no resource list, and an empty list
            // when the center has no resources.
            DropDownPopupPageViewModel dropDownVm = null;
            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.FlightGlobalInfos.ToString()))
            {
                string json = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.FlightGlobalInfos.ToString());
                FlightGlobalInfosHttpModel globalInfos = JsonConvert.DeserializeObject<FlightGlobalInfosHttpModel>(json);
                if (globalInfos != null && globalInfos.PhysicalResources != null)
                {
                    dropDownVm = new DropDownPopupPageViewModel { PhysicalResources = new List<PhysicalResourceViewModel>() };
                    foreach (PhysicalResourceFhr resource in globalInfos.PhysicalResources.Where(o => o.TrainingCenterCode == trainingCenterCode).OrderBy(o => o.Code))
                    {
                        PhysicalResourceViewModel resourceVm = new PhysicalResourceViewModel
                        {
                            Id = resource.Id,
                            Code = resource.Code,
                            Name = resource.Name,
                            ResourceTypeCode = resource.ResourceTypeCode,
                            SingleMultiEngine = resource.SingleMultiEngine,
                            TrainingCenterCode = resource.TrainingCenterCode
                        };
                        dropDownVm.PhysicalResources.Add(resourceVm);
                    }
                }
            }
            return Task.FromResult(dropDownVm);
        }

        /// <summary>
        /// Get Flight Cancellation Reason Labels List from json file
        /// </summary>
        /// <returns>FlightCancellationReasonLabels List</returns>
        public static Task<DropDownPopupPageViewModel> GetFlightCancellationReasonLabelsList()
        {
            // Returns all stored cancellation reasons sorted by Name in an already completed task,
            // or null when the file or the list does not exist.
            DropDownPopupPageViewModel dropDownVm = null;
            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.FlightGlobalInfos.ToString()))
            {
                string json = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.FlightGlobalInfos.ToString());
                FlightGlobalInfosHttpModel globalInfos = JsonConvert.DeserializeObject<FlightGlobalInfosHttpModel>(json);
                if (globalInfos != null && globalInfos.FlightCancellationReasons != null)
                {
                    dropDownVm = new DropDownPopupPageViewModel { FlightCancellationReasonLabels = new List<FlightCancellationReasonLabelViewModel>() };
                    foreach (FlightCancellationReason reason in globalInfos.FlightCancellationReasons.OrderBy(o => o.Name))
                    {
                        FlightCancellationReasonLabelViewModel reasonVm = new FlightCancellationReasonLabelViewModel { Id = reason.Id, Name = reason.Name };
                        dropDownVm.FlightCancellationReasonLabels.Add(reasonVm);
                    }
                }
            }
            return Task.FromResult(dropDownVm);
        }

        // Method to save updated session (after save of flight)
        public static void SaveUpdatedFlightInLocalFile(SessionViewModel sessionVm)
        {
            // Replaces the planning session that has the same Flight.Id with sessionVm, writes the
            // Sessions file, then updates the Flights file through AddOrUpdateLocalData with the
            // flag set to false. When no session matches, the list is written back unchanged and
            // only the Flights file changes.
            List<SessionViewModel> sessions = PlanningHelper.GetAllSessions();
            if (sessions != null && sessions.Count > 0)
            {
                SessionViewModel localSession = sessions.Where(o => o.Flight.Id == sessionVm.Flight.Id).FirstOrDefault();
                int index = sessions == null ? -1 : sessions.IndexOf(localSession);
                if (localSession != null && index > -1)
                {
                    sessions[index] = sessionVm;
                }
            }
            DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.Sessions.ToString(), JsonConvert.SerializeObject(sessions));
            AddOrUpdateLocalData(sessionVm, false);
        }

        // Method to get session in local file by flightId
        private static SessionViewModel GetSessionInLocalFileWithFlightId(int flightId)
        {
            // Returns a new empty session when the planning list is null or empty, null when
            // sessions exist but none has this flight id, and otherwise the first match.
            SessionViewModel session = new SessionViewModel();
            List<SessionViewModel> sessions = PlanningHelper.GetAllSessions();
            if (sessions != null && sessions.Count > 0)
            {
                session = sessions.Where(o => o.Flight.Id == flightId).FirstOrDefault();
            }
            return session;
        }

        public static bool CheckAirportsLocalFileContent()
        {
            // Returns true only when the Airports file exists and holds at least one airport.
            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.Airports.ToString()))
            {
                string json = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.Airports.ToString());
                AirportsModel airports = JsonConvert.DeserializeObject<AirportsModel>(json);
                if (airports == null || airports.Airports == null || airports.Airports.Count == 0)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public static bool CheckEquipmentsLocalFileContent()
        {
            // Returns true only when the global infos file holds at least one physical resource,
            // for any center.
            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.FlightGlobalInfos.ToString()))
            {
                string json = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.FlightGlobalInfos.ToString());
                FlightGlobalInfosHttpModel globalInfos = JsonConvert.DeserializeObject<FlightGlobalInfosHttpModel>(json);
                if (globalInfos == null || globalInfos.PhysicalResources == null || globalInfos.PhysicalResources.Count == 0)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Set Single Engine / Multi Engine property for FHR
        /// This value comes from physical resource local file json
        /// </summary>
        /// <param name="sessionVm">SessionViewModel</param>
        /// <returns>SessionViewModel</returns>
        public static SessionViewModel SetSingleMultiEnginePropertyWithLocalPhysicalResource(SessionViewModel sessionVm)
        {
            // Looks up the resource by code and training center. When none matches,
            // SingleMultiEngine becomes null, because FirstOrDefault on bool? gives null. Nothing
            // changes when the file does not exist or has no resources. Returns the same instance
            // it was given.
            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.FlightGlobalInfos.ToString()))
            {
                string json = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.FlightGlobalInfos.ToString());
                FlightGlobalInfosHttpModel globalInfos = JsonConvert.DeserializeObject<FlightGlobalInfosHttpModel>(json);
                if (globalInfos != null && globalInfos.PhysicalResources != null && globalInfos.PhysicalResources.Count > 0)
                {
                    bool? singleMultiEngine = globalInfos.PhysicalResources
                        .Where(o => o.Code == sessionVm.Flight.PhysicalResourceCode && o.TrainingCenterCode == sessionVm.TcCode)
                        .Select(p => p.SingleMultiEngine)
                        .FirstOrDefault();
                    sessionVm.Flight.SingleMultiEngine = singleMultiEngine;
                }
            }
            return sessionVm;
        }

        /// <summary>
        /// Set single multi engine duration in local fhr file 
        /// for this flight
        /// </summary>
        /// <param name="sessionVm">SessionViewModel</param>
        public static void SetSingleMultiEngineDurationInLocalFhrFile(SessionViewModel sessionVm)
        {
            // Moves the engine time of this flight's draft records to the column that matches the
            // resource: with SingleMultiEngine false, ME time moves to SE; with true, SE time
            // moves to ME; with null, both stay. For example, ME 01:30 with false gives SE 01:30
            // and ME 00:00, and the second check does not swap it back because the flag is not
            // true.
            if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.FHRs.ToString()))
            {
                string json = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.FHRs.ToString());
                List<FlightHourRecordViewModel> fhrs = JsonConvert.DeserializeObject<List<FlightHourRecordViewModel>>(json);
                if (fhrs != null && fhrs.Count > 0)
                {
                    List<FlightHourRecordViewModel> flightFhrs = fhrs.Where(o => o.FlightId == sessionVm.Flight.Id).ToList();
                    if (flightFhrs != null && flightFhrs.Count > 0)
                    {
                        foreach (FlightHourRecordViewModel fhr in flightFhrs)
                        {
                            if (fhr.MeDuration > TimeSpan.Zero)
                            {
                                if (sessionVm.Flight.SingleMultiEngine.HasValue)
                                {
                                    if (!sessionVm.Flight.SingleMultiEngine.Value)
                                    {
                                        fhr.SeDuration = fhr.MeDuration;
                                        fhr.MeDuration = TimeSpan.Zero;
                                    }
                                }
                            }

                            if (fhr.SeDuration > TimeSpan.Zero)
                            {
                                if (sessionVm.Flight.SingleMultiEngine == true)
                                {
                                    fhr.MeDuration = fhr.SeDuration;
                                    fhr.SeDuration = TimeSpan.Zero;
                                }
                            }
                            // Matched records are removed and added again at the end of the list,
                            // so their order in the file changes but the count does not.
                            fhrs.Remove(fhr);
                        }
                        fhrs.AddRange(flightFhrs);
                        DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.FHRs.ToString(), JsonConvert.SerializeObject(fhrs));
                    }
                }
            }
        }

        /// <summary>
        /// Formats as hh:mm from the Hours and Minutes components only, so days are dropped: 1 day
        /// 02:05 gives "02:05", and 00:07 gives "00:07". A null value gives "00:00".
        /// </summary>
        public static string ConvertTimeSpanToString(TimeSpan? time)
        {
            if (time.HasValue)
            {
                string hours = time.Value.Hours >= 10 ? time.Value.Hours.ToString() : "0" + time.Value.Hours.ToString();
                string minutes = time.Value.Minutes >= 10 ? time.Value.Minutes.ToString() : "0" + time.Value.Minutes.ToString();
                return hours + ":" + minutes;
            }
            return "00:00";
        }

        /// <summary>
        /// Cuts the time down to the minute and keeps the date: 14:05:37.250 becomes 14:05:00.
        /// </summary>
        public static DateTime RemoveSecondsFromDateTime(DateTime date)
        {
            return date.Date + new TimeSpan(date.TimeOfDay.Hours, date.TimeOfDay.Minutes, 0);
        }

        /// <summary>
        /// Convert date to only string formatted time (example : 01:15)
        /// </summary>
        /// <param name="date">DateTime to format</param>
        /// <returns>String with formatted time</returns>
        public static string ConvertDateToTimeString(DateTime date)
        {
            // Pads hour and minute to two digits, so 9:05 gives "09:05".
            string hours = date.Hour >= 10 ? date.Hour.ToString() : "0" + date.Hour.ToString();
            string minutes = date.Minute >= 10 ? date.Minute.ToString() : "0" + date.Minute.ToString();
            return hours + ":" + minutes;
        }

        /// <summary>
        /// Convert formatted string with only time, to TimeSpan type
        /// </summary>
        /// <param name="timeStr">String to convert</param>
        /// <returns>TimeSpan</returns>
        public static TimeSpan ConvertFormattedStringToTimeSpan(string timeStr)
        {
            // Reads fixed positions: two hour digits at 0-1 and two minute digits at 3-4, so
            // "01:15" gives 1 h 15 min; the separator is not checked. A shorter string throws
            // ArgumentOutOfRangeException from Substring, and non-numeric parts throw
            // FormatException from int.Parse.
            string hours = timeStr.Substring(0, 2);
            string minutes = timeStr.Substring(3, 2);
            return new TimeSpan(int.Parse(hours), int.Parse(minutes), 0);
        }

        public static void UpdateFlightPhaseDurationForAllPilots(FlightHourRecordPageViewModel pageVm)
        {
            // Every pilot gets the selected record's end minus its start; for example, 10:00 to
            // 11:30 gives 01:30. An end before the start gives a negative duration.
            TimeSpan duration = pageVm.Session.Flight.SelectedFlightHourRecord.DatetimeEnd - pageVm.Session.Flight.SelectedFlightHourRecord.DatetimeStart;
            foreach (PilotViewModel pilot in pageVm.Session.Pilots)
            {
                pilot.FlightPhaseDuration = duration;
            }
        }

        /// <summary>
        /// Unselect all miissions that could be checked but not saved in the view model
        /// </summary>
        /// <param name="pageVm">FlightHourRecordPageViewModel</param>
        public static void UnselectAllMissionsForSelectedPilot(FlightHourRecordPageViewModel pageVm)
        {
            // Clears IsSelected on the selected trainee's missions; nothing happens when there is
            // no selected trainee or no missions.
            PilotViewModel selectedTrainee = pageVm.Session.Flight.SelectedTrainee;
            if (selectedTrainee != null)
            {
                List<FlightMissionViewModel> missions = selectedTrainee.Missions;
                if (missions != null && missions.Count > 0)
                {
                    foreach (FlightMissionViewModel mission in missions)
                    {
                        mission.IsSelected = false;
                    }
                }
            }
        }

        public static async Task ValidateFlightHourRecords(SessionViewModel sessionVm)
        {
            // Validates the flight's records. For flight sessions, modified records are first
            // checked for mission status conflicts, and a conflict shows an alert and stops here.
            // Otherwise the SessionId is reset from the pilots' missions for flights, the flight
            // is marked validated and not in error, the records are saved and the page is locked.
            bool hasInconsistency = false;
            if (sessionVm.IsFlight)
            {
                // Only records with IsModified take part in the status check.
                List<FlightHourRecordViewModel> modifiedFhrs = sessionVm.Flight.FlightHourRecords.Where(o => o.IsModified).ToList();
                hasInconsistency = CheckMissionStatusInconsistencyInFhrTrainee(sessionVm.Pilots, modifiedFhrs);
                if (hasInconsistency)
                {
                    FlightHourRecordHelper.DisplayAlertPopupMessage("Please check the mission status. For example, a mission can't be completed on an entry and have another status on the next entry.");
                }
            }

            if (!hasInconsistency)
            {
                if (sessionVm.IsFlight)
                {
                    // For a course flight, the first mission of the first pilot gives the session
                    // id, so that pilot must have at least one mission. For a flight without a
                    // course, the first pilot with missions gives it, and the session id is kept
                    // when no pilot has any.
                    if (!sessionVm.IsFlightNoCursus)
                    {
                        sessionVm.SessionId = sessionVm.Pilots.FirstOrDefault().Missions.FirstOrDefault().SessionId;
                    }
                    else
                    {
                        foreach (PilotViewModel pilot in sessionVm.Pilots)
                        {
                            if (pilot.Missions.Count > 0)
                            {
                                sessionVm.SessionId = pilot.Missions.FirstOrDefault().SessionId;
                                break;
                            }
                        }
                    }
                }
                sessionVm.Flight.Validate = true;
                sessionVm.Flight.HasError = false;
                await SaveFlightHourRecords(sessionVm, true);
                // The page is locked even when SaveFlightHourRecords has set Validate back to
                // false after an error.
                MakeFhrReadOnlyNextToValidate(sessionVm);
            }
        }

        /// <summary>
        /// Get Trainees Name with no mission status
        /// </summary>
        /// <param name="sessionVm">SessionViewModel</param>
        /// <returns>Trainees Name with no mission status</returns>
        public static string GetTraineeAndMissionWithNoStatus(SessionViewModel sessionVm)
        {
            // Lists the planned trainee missions that no record covers. A planned mission whose
            // teaching unit is not PAX counts as not started when no mission in any record has the
            // same SessionId. Results are grouped by TraineeId into one line per trainee, and the
            // lines are joined with carriage returns. For example, planned U1 and U2 with records
            // covering only U1's session gives "Mission(s) U2 not started for trainee" followed by
            // the name. Returns an empty string when everything is covered.
            List<FlightMissionViewModel> missionsInFhrs = new List<FlightMissionViewModel>();
            List<FlightMissionViewModel> missionsPlanned = new List<FlightMissionViewModel>();
            List<FlightMissionViewModel> missionsNotStarted = new List<FlightMissionViewModel>();
            List<string> messages = new List<string>();

            List<FlightHourRecordViewModel> fhrs = sessionVm.Flight.FlightHourRecords.ToList();
            if (fhrs != null && fhrs.Count > 0)
            {
                foreach (FlightHourRecordViewModel fhr in fhrs)
                {
                    List<FlightMissionViewModel> fhrMissions = fhr.Missions;
                    if (fhrMissions != null && fhrMissions.Count > 0)
                    {
                        foreach (FlightMissionViewModel mission in fhrMissions)
                        {
                            missionsInFhrs.Add(mission);
                        }
                    }
                }
            }

            List<TraineeViewModel> trainees = sessionVm.Trainees.ToList();
            if (trainees != null && trainees.Count > 0)
            {
                foreach (TraineeViewModel trainee in trainees)
                {
                    List<FlightMissionViewModel> traineeMissions = trainee.Missions;
                    if (traineeMissions != null && traineeMissions.Count > 0)
                    {
                        foreach (FlightMissionViewModel mission in traineeMissions.Where(o => o.TeachingUnit != "PAX"))
                        {
                            missionsPlanned.Add(mission);
                        }
                    }
                }
            }

            foreach (FlightMissionViewModel missionPlanned in missionsPlanned)
            {
                FlightMissionViewModel missionInFhr = missionsInFhrs.FirstOrDefault(o => o.SessionId == missionPlanned.SessionId);
                if (missionInFhr == null)
                {
                    missionsNotStarted.Add(missionPlanned);
                }
            }

            if (missionsNotStarted != null && missionsNotStarted.Count > 0)
            {
                List<int> traineeIds = missionsNotStarted.Select(o => o.TraineeId).Distinct().ToList();
                foreach (int traineeId in traineeIds)
                {
                    // Each TraineeId found in the missions must belong to one of the session's
                    // trainees, because the name lookup uses the FirstOrDefault result directly.
                    string traineeName = trainees.FirstOrDefault(o => o.Id == traineeId).FirstName + " " + trainees.FirstOrDefault(o => o.Id == traineeId).LastName;
                    List<string> teachingUnits = missionsNotStarted.Where(o => o.TraineeId == traineeId).Select(o => o.TeachingUnit).ToList();
                    string teachingUnitsStr = string.Join(", ", teachingUnits);
                    messages.Add("Mission(s) " + teachingUnitsStr + " not started for trainee " + traineeName);
                }
            }
            return string.Join("\r", messages);
        }
    }
}
