namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// An airport of a flight (departure, arrival, via)
    /// </summary>
    public class AirportViewModel : PageBaseViewModel
    {
        private string _code;

        public int Id { get; set; }

        public string Code
        {
            get { return _code; }
            set
            {
                _code = value;
                OnPropertyChanged("Code");
            }
        }

        public string Name { get; set; }
    }
}
