#pragma warning disable 1591
#pragma warning disable 169
#pragma warning disable 414
#pragma warning disable 219
#pragma warning disable 105
#pragma warning disable 612
#pragma warning disable 618

namespace TrainingByRalsaro.Views.Tablet {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class FlightHourRecordPage : global::TrainingByRalsaro.BaseContentPage {
    }
}

#pragma warning restore 1591
