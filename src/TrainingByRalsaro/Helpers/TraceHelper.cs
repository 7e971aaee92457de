/*
 * Keeps a JSON list of error records in a local file reached through the platform file helper.
 * InsertTraceError reads the list, appends the new exception and writes the whole list back.
 * PurgeExistingTraceError drops records older than four months. ClearExistingTraceError empties
 * the list. GetTraceErrorViewModelFromFile loads the list newest first for display. Writes first
 * save an empty list and then the new content, and parse and file errors inside the try blocks are
 * caught and ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace TrainingByRalsaro.Helpers
{
    public class TraceError
    {
        public TraceError()
        {
            // The constructor stamps the current time. When Json.NET deserializes a record, it
            // then sets the stored value over it, and the purge and the newest-first ordering rely
            // on that stored value.
            ThrowDateTime = DateTime.Now;
        }

        public DateTime ThrowDateTime { get; set; }
        public string StackTrace { get; set; }
        public string Message { get; set; }
        public string Source { get; set; }
    }

    public class DeserializeTraceError : TraceError
    {
        public string JsonData { get; set; }
    }

    public static class TraceHelper
    {
        public static void InsertTraceError(Exception exception)
        {
            try
            {
                List<TraceError> listTraceError = new List<TraceError>();

                var fileHelper = DependencyService.Get<IFileHelper>();
                if (fileHelper.Exists(TrainingByRalsaro.Enums.ApplicationFiles.TraceError.ToString()))
                {
                    //file exists
                    var dataFile = fileHelper.LoadText(TrainingByRalsaro.Enums.ApplicationFiles.TraceError.ToString());
                    try
                    {
                        // If the file content cannot be parsed, the assignment never happens, so
                        // the new entry starts a fresh list.
                        listTraceError = JsonConvert.DeserializeObject<List<TraceError>>(dataFile);
                        // A file holding JSON null deserializes to null, so it falls back to an
                        // empty list.
                        listTraceError = listTraceError ?? new List<TraceError>();

                    }
                    catch (Exception ex) { }
                }

                // Only message, stack trace and source are copied from the exception; the time
                // comes from the TraceError constructor.
                listTraceError.Add(new TraceError()
                {
                    Message = exception.Message,
                    StackTrace = exception.StackTrace,
                    Source = exception.Source
                });

                //First reset
                fileHelper.SaveText(TrainingByRalsaro.Enums.ApplicationFiles.TraceError.ToString(), JsonConvert.SerializeObject(new List<TraceError>()));
                //Then Save
                fileHelper.SaveText(TrainingByRalsaro.Enums.ApplicationFiles.TraceError.ToString(), JsonConvert.SerializeObject(listTraceError));
            }
            catch (Exception ex) { }
        }

        public static void PurgeExistingTraceError()
        {
            var fileHelper = DependencyService.Get<IFileHelper>();
            if (fileHelper.Exists(TrainingByRalsaro.Enums.ApplicationFiles.TraceError.ToString()))
            {
                //file exists
                var dataFile = fileHelper.LoadText(TrainingByRalsaro.Enums.ApplicationFiles.TraceError.ToString());
                try
                {
                    //we keep only the entries of the last 4 months
                    var listTraceError = JsonConvert.DeserializeObject<List<TraceError>>(dataFile);
                    // Example: called on 15 June, the cutoff is 15 February at the current time of
                    // day, so a record from 14 February is dropped. If the file holds null, Where
                    // throws and the catch leaves the file unchanged.
                    var listTraceErrorCut = listTraceError.Where(o => o.ThrowDateTime >= DateTime.Now.AddMonths(-4)).ToList();
                    fileHelper.SaveText(TrainingByRalsaro.Enums.ApplicationFiles.TraceError.ToString(), JsonConvert.SerializeObject(new List<TraceError>()));
                    fileHelper.SaveText(TrainingByRalsaro.Enums.ApplicationFiles.TraceError.ToString(), JsonConvert.SerializeObject(listTraceErrorCut));
                }
                catch (Exception ex) { }
            }
        }
        public static void ClearExistingTraceError()
        {
            var fileHelper = DependencyService.Get<IFileHelper>();
            if (fileHelper.Exists(TrainingByRalsaro.Enums.ApplicationFiles.TraceError.ToString()))
            {
                //file exists we purge data
                try
                {
                    // The file is overwritten with an empty JSON array rather than deleted.
                    fileHelper.SaveText(TrainingByRalsaro.Enums.ApplicationFiles.TraceError.ToString(), JsonConvert.SerializeObject(new List<TraceError>()));
                }
                catch (Exception ex) { }
            }
        }

        public static TraceErrorViewModel GetTraceErrorViewModelFromFile()
        {
            var traceErrorVM = new TraceErrorViewModel();

            var fileHelper = DependencyService.Get<IFileHelper>();
            if (fileHelper.Exists(TrainingByRalsaro.Enums.ApplicationFiles.TraceError.ToString()))
            {
                //file exists we load data
                traceErrorVM.TraceErrorFileSize = fileHelper.GetFileSize(TrainingByRalsaro.Enums.ApplicationFiles.TraceError.ToString());
                traceErrorVM.TraceErrorFilePath = fileHelper.GetLocalFilePath(TrainingByRalsaro.Enums.ApplicationFiles.TraceError.ToString());

                var dataFile = fileHelper.LoadText(TrainingByRalsaro.Enums.ApplicationFiles.TraceError.ToString());
                try
                {
                    var listTraceError = JsonConvert.DeserializeObject<List<TraceError>>(dataFile);
                    // Sorted newest first. A null list throws here, before Clear, and the view
                    // model keeps its collection as constructed.
                    listTraceError = listTraceError.OrderByDescending(o => o.ThrowDateTime).ToList();
                    traceErrorVM.TraceErrorInformation.Clear();

                    foreach (var item in listTraceError)
                    {
                        traceErrorVM.TraceErrorInformation.Add(new TraceErrorInformation()
                        {
                            Message = item.Message,
                            Source = item.Source,
                            StackTrace = item.StackTrace,
                            ThrowDateTime = item.ThrowDateTime
                        });
                    }

                }
                catch (Exception ex) { }
            }
            return traceErrorVM;
        }
    }
}
