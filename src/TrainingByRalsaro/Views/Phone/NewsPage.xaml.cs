/*
 * Loads the news list for a phone page, binds it to the page content and opens a detail page when
 * an item is tapped. On first appearance, if the RSS backend is reachable, it checks up to five
 * times, two seconds apart, for a locally stored sites-info file. It then fetches the feed of the
 * first company listed there, converts the RSS XML to JSON and then to model objects, and keeps
 * only items inside that company's timeframe, newest first. When the backend is unreachable it
 * falls back to the list saved by an earlier load. Each successful load replaces the view model,
 * rebinds the content and saves the list to file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsPage:BaseContentPage
    {
        /// <summary>
        /// Replaced by a new instance after each load, so a reference taken before loading does not
        /// see the loaded list.
        /// </summary>
        public PageNewsViewModel PageNewsViewModel { get; set; }
        
        /// <summary>
        /// Cleared only when a load finishes without an exception, so a failed load runs again the
        /// next time the page appears.
        /// </summary>
        public bool IsFirstLoading { get; set; }

        public NewsPage()
        {
            InitializeComponent();
            Title = "News";
            // Starts busy so the page shows its busy state until LoadNews clears it.
            PageNewsViewModel = new PageNewsViewModel
            {
                IsBusy = true
            };
            Content.BindingContext = PageNewsViewModel;
            IsFirstLoading = true;
        }
        
        /// <summary>
        /// The page is tracked on every appearance, but base.OnAppearing runs only on first-load
        /// appearances, after the load has been awaited.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (IsFirstLoading)
            {
                await LoadNews();
                base.OnAppearing();
            }
            DependencyService.Get<IGoogleAnalyticsHelper>().TrackPage(Enums.TrackingPage.News.GetStringValue());
        }
        
        private async Task LoadNews()
        {
            try
            {
                var newsList = new List<NewsViewModel>();
                
                if (await BackendHelper.IsReachable(BackendHelper.UrlApiRss, true, true))
                {
                    // Waits for the sites-info file with at most five checks, pausing two seconds
                    // after each miss, so about ten seconds in all before giving up.
                    var nbTries = 0;
                    var siteInfoOk = false;
                    var nbTriesMax = 5;
                    while (nbTries < nbTriesMax && !siteInfoOk)
                    {
                        if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.SitesInfo.ToString()))
                        {
                            siteInfoOk = true;
                            var sitesInfoJson = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.SitesInfo.ToString());
                            var companies = JsonConvert.DeserializeObject<List<CompanyInfoModel>>(sitesInfoJson);

                            // If the list of companies is null or empty, the break below ends the
                            // loop with siteInfoOk true, so no alert is shown and an empty list is
                            // bound and saved.
                            if (companies != null && companies.Count > 0)
                            {
                                using (HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                                {
                                    client.Timeout = TimeSpan.FromSeconds(300);
                                    // Only the first company's feed URL and timeframe are used.
                                    var url = companies.FirstOrDefault()?.NewsUrl;
                                    var newsTimeframe = companies.FirstOrDefault().NewsTimeframe;
                                    HttpResponseMessage response = await client.GetAsync(url);
                                    if (response.IsSuccessStatusCode)
                                    {
                                        //Serialize XML to XmlDocument
                                        XmlDocument doc = new XmlDocument();
                                        // With no resolver, parsing the feed does not fetch DTDs
                                        // or other external resources.
                                        doc.XmlResolver = null;
                                        var value = await response.Content.ReadAsStringAsync();
                                        doc.LoadXml(value);

                                        //Serialize XmlDocument to Json
                                        string jsonText =
                                            JsonConvert.SerializeXmlNode(doc);

                                        // These renames make Json.NET's CDATA node name and the
                                        // content:encoded element match the properties read later
                                        // as news.Content.Cdata.
                                        jsonText = jsonText.Replace("#cdata-section", "cdata");
                                        jsonText = jsonText.Replace("content:encoded", "content");

                                        //Deserialize Json to .NET Objects   
                                        var newsCollection =
                                            JsonConvert.DeserializeObject<NewsResponseHttpModel>(jsonText);

                                        if (newsCollection != null)
                                        {
                                            foreach (var news in newsCollection.Rss.Channel.Item.OrderByDescending(o => o.PubDate))
                                            {
                                                // Ages are measured from local time. For example,
                                                // with a timeframe of 7, an item 3.5 days old is
                                                // kept and one 8 days old is skipped.
                                                if ((DateTime.Now - news.PubDate).TotalDays <= newsTimeframe)
                                                {
                                                    var model = new NewsViewModel
                                                    {
                                                        Title = news.Title,
                                                        Link = news.Link,
                                                        PublishedDate = news.PubDate,
                                                        Author = news.Author,
                                                        Content = NewsHelper.FormatNewsContent(news.Content.Cdata)
                                                    };
                                                    newsList.Add(model);
                                                }
                                            }
                                        }
                                    }

                                    // Ends the retry loop whatever the HTTP status. A non-success
                                    // response leaves the list empty.
                                    break;
                                }
                            }

                            break;
                        }

                        nbTries++;
                        await Task.Delay(2000);
                    }

                    // siteInfoOk is still false here only when all five checks found no sites-info
                    // file.
                    PageNewsViewModel.IsBusy = false;
                    if (!siteInfoOk)
                    {
                        await DisplayAlert("News",
                            "No network connection. Please, check your connectivity before loading news.", "Ok");
                    }

                }
                else if (DependencyService.Get<IFileHelper>().Exists(Enums.ApplicationFiles.News.ToString()))
                {
                    var newsJson = DependencyService.Get<IFileHelper>().LoadText(Enums.ApplicationFiles.News.ToString());
                    newsList = JsonConvert.DeserializeObject<List<NewsViewModel>>(newsJson);
                }
                else
                {
                    await DisplayAlert("News",
                        "No network connection. Please, check your connectivity before loading news.", "Ok");
                }

                // A new view model is built instead of the existing one being updated, so the
                // BindingContext has to be reassigned below for the page to show it.
                PageNewsViewModel = new PageNewsViewModel();
                PageNewsViewModel.IsBusy = false;
                PageNewsViewModel.ListNews = new System.Collections.ObjectModel.ObservableCollection<NewsViewModel>(newsList);
                if (PageNewsViewModel.ListNews.Count > 0)
                {
                    // Preselects the newest item, because items were added in descending date
                    // order.
                    PageNewsViewModel.SelectedNews = PageNewsViewModel.ListNews.FirstOrDefault();
                }
                
                Content.BindingContext = PageNewsViewModel;

                //Save here list of news to file
                DependencyService.Get<IFileHelper>().SaveText(Enums.ApplicationFiles.News.ToString(), JsonConvert.SerializeObject(newsList));
                // Reached after the save on every path, including the cached and no-network ones.
                // In those cases the saved file gets the cached list or an empty list.
                IsFirstLoading = false;
            }
            catch (Exception e)
            {
                // Clears busy on whichever view model is current and shows a generic error.
                // IsFirstLoading stays true.
                PageNewsViewModel.IsBusy = false;
                await DisplayAlert("News", Constants.NEWS_ERROR, "Ok");
            }
        }

        private async void OnNewsSelected(object sender, EventArgs e)
        {
            // The tapped StackLayout is the sender; its child named SelectedTag is highlighted
            // while the detail page opens.
            var selectedTag = ((StackLayout)sender).FindByName<StackLayout>("SelectedTag");
            selectedTag.BackgroundColor = (Color)Application.Current.Resources["MediumBlue"];
            // The tap gesture's parameter carries the NewsViewModel of the tapped item.
            var newsDetail = new NewsDetailPage((NewsViewModel)((TappedEventArgs)e).Parameter);                
            await Navigation.PushAsync(newsDetail);
            // Keeps the highlight for half a second after the push, then resets it to white so the
            // item looks unselected on return.
            await Task.Delay(500);
            selectedTag.BackgroundColor = Color.White;
        }
    }
}
