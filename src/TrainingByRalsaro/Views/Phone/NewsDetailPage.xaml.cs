/*
 * Shows one news item bound to the given view model, reports a page view each time the page
 * appears, and opens the item's link on tap.
 */
namespace TrainingByRalsaro.Views.Phone {
    using System;
    using TrainingByRalsaro.ViewModels;
    using TrainingByRalsaro.Helpers;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class NewsDetailPage : BaseContentPage {
        
        public NewsDetailPage(NewsViewModel news) {
            this.InitializeComponent();
            Title = "News";
            BindingContext = news;
        }
        
        protected override void OnAppearing() {
            base.OnAppearing();
            DependencyService.Get<IGoogleAnalyticsHelper>().TrackPage(Enums.TrackingPage.NewsDetail.GetStringValue());
        }
        
        private void OnBrowseUrl(object sender, EventArgs e) {
            // The tap gesture must supply a NewsViewModel as its parameter, or this cast throws.
            var news = (NewsViewModel)((TappedEventArgs)e).Parameter;
            // The Link must be an absolute URI string for the Uri constructor to accept it.
            Device.OpenUri(new Uri(news.Link));
        }
    }
}
