using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// Colour of the flight hour record picto of a session (normal, pending, saved)
    /// </summary>
    public class FhrPictoColor : PageBaseViewModel
    {
        private Color _color;

        public Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
                OnPropertyChanged("Color");
            }
        }
    }

    /// <summary>
    /// Colour of the grade sheet picto of a session (normal, pending, closed)
    /// </summary>
    public class GradeSheetPictoColor : PageBaseViewModel
    {
        private Color _color;

        public Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
                OnPropertyChanged("Color");
            }
        }
    }

    /// <summary>
    /// Colour of the grade sheet button of a trainee or a mission (normal, pending, validated)
    /// </summary>
    public class GradeSheetTraineePictoColor : PageBaseViewModel
    {
        private Color _color;

        public Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
                OnPropertyChanged("Color");
            }
        }
    }
}
