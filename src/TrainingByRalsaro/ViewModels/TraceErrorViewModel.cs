/*
 * Holds trace-error display data: the error file's path and size and a list of recorded errors,
 * each with its time, message, source and stack trace. The list starts empty, and no property
 * raises change notifications.
 */
using System;
using System.Collections.ObjectModel;

namespace TrainingByRalsaro.ViewModels
{
    public class TraceErrorViewModel : PageBaseViewModel
    {
        public TraceErrorViewModel()
        {
            TraceErrorInformation = new ObservableCollection<TraceErrorInformation>();
        }
        public decimal TraceErrorFileSize { get; set; }
        public string TraceErrorFilePath { get; set; }
        public ObservableCollection<TraceErrorInformation> TraceErrorInformation { get; set; }
    }

    public class TraceErrorInformation
    {
        public DateTime ThrowDateTime { get; set; }
        public string StackTrace { get; set; }
        public string Message { get; set; }
        public string Source { get; set; }
    }
}
