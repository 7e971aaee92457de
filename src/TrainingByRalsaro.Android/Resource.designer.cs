namespace TrainingByRalsaro.Droid
{
    /// <summary>
    /// Android resource ids (the Android build generates this class in a Xamarin project).
    /// </summary>
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int launcher_icon = 0x7f080001;
        }
    }
}
