/*
 * Shows the sites of training centers on a tablet page, building each site card in code. The
 * constructor subscribes to a MessagingCenter message that carries a list of company info. On each
 * message it builds a new view model from the first company's training centers, sorted by name,
 * and fills in missing site photos from the file helper. It then selects the first center, binds
 * the page content and renders that center's sites. Tapping a center changes the selection and
 * renders the cards again. LoadTrainingCenterSites rebuilds the ListSites container from scratch,
 * and Photo_SizeChanged sizes each photo to the card width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;

namespace TrainingByRalsaro.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteInfoPage : BaseContentPage
	{
        /// <summary>
        /// Stays null until the first RefreshSiteInfo message arrives, and each later message
        /// replaces it. OnTrainingCenterSelected writes to it, so a tap only works after a message
        /// has been handled.
        /// </summary>
        public SiteInfoTabletViewModel SiteInfoTabletViewModel { get; set; }
        public SiteInfoPage ()
		{
			InitializeComponent ();
            Title = "Site information";
            // The null source argument accepts the message from any sender. Each message builds a
            // fresh view model, so the current selection is reset to the first center every time.
            MessagingCenter.Subscribe<List<CompanyInfoModel>>(this, Enums.MessagingCenterKey.RefreshSiteInfo.ToString(), (listCompanyInfoModel) =>
            {
                SiteInfoTabletViewModel = new SiteInfoTabletViewModel();


                // With an empty list the view model keeps its defaults, and the load call below
                // gets an empty list, which only clears the displayed sites.
                if (listCompanyInfoModel.Count > 0)
                {
                    // Only the first company in the message is used; the others are ignored. Its
                    // centers are ordered by Name, so the first one selected below is the
                    // alphabetically first.
                    SiteInfoTabletViewModel.TrainingCenters = new System.Collections.ObjectModel.ObservableCollection<TrainingCenterViewModel>(listCompanyInfoModel.FirstOrDefault().TrainingCenters.OrderBy(o => o.Name));

                    foreach (var trainingCenter in SiteInfoTabletViewModel.TrainingCenters)
                    {
                        foreach(SiteViewModel site in trainingCenter.Sites)
                        {
                            // The try wraps each site, so a failed photo load for one site does
                            // not stop the other sites from loading.
                            try
                            {
                                // A photo that is already set is kept. Only empty ones are loaded
                                // from the file helper, looked up by the site's Id.
                                if (string.IsNullOrEmpty(site.Photo))
                                {
                                    site.Photo = Xamarin.Forms.DependencyService.Get<IFileHelper>().LoadImageBase64(site.Id);
                                }
                            }
                            catch(Exception ex)
                            {
                                // The failure is only reported to analytics. The site's photo
                                // stays empty, so LoadTrainingCenterSites adds no image for it.
                                DependencyService.Get<IGoogleAnalyticsHelper>().TrackException(ex, false);
                            }
                        }
                        
                    }

                    // FirstOrDefault gives null when the company has no centers. The
                    // null-conditional chain below handles that case.
                    SiteInfoTabletViewModel.SelectedTrainingCenter = SiteInfoTabletViewModel.TrainingCenters.FirstOrDefault();

                 

                }

                Content.BindingContext = SiteInfoTabletViewModel;

                // If there is no selected center or it has no Sites, an empty list is passed, so
                // the previous cards are cleared and nothing new is drawn.
                LoadTrainingCenterSites(SiteInfoTabletViewModel.SelectedTrainingCenter?.Sites?.ToList() ?? new List<SiteViewModel>());

            }, null);
        }

       
        private void OnTrainingCenterSelected(object sender, EventArgs e)
        {

            // The tap gesture's CommandParameter must be the tapped TrainingCenterViewModel. Any
            // other event-args type or parameter makes these casts throw.
            TrainingCenterViewModel trainingCenterViewModel = (TrainingCenterViewModel)((TappedEventArgs)e).Parameter;
            SiteInfoTabletViewModel.SelectedTrainingCenter = trainingCenterViewModel;

            // ToList takes a snapshot of the sites, so the cards show the collection as it was at
            // tap time.
            LoadTrainingCenterSites(trainingCenterViewModel.Sites.ToList());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Tracking runs each time the page appears, not only when it is first created.
            DependencyService.Get<IGoogleAnalyticsHelper>().TrackPage(Enums.TrackingPage.SiteInfo.GetStringValue());
        }

        /// <summary>
        /// Scales the photo to the full width of its parent stack while keeping the aspect ratio of
        /// the stored image, which is read by site Id. For example, a 600-wide stack and a 1200x800
        /// image give a ratio of 0.5, so the width request is 600 and the height request is 400.
        /// </summary>
        private void Photo_SizeChanged(object sender, EventArgs e)
        {

            Image imageShare = (Image)sender;
            StackLayout stackLayout = (StackLayout)imageShare.Parent;
            SiteViewModel siteViewModel = (SiteViewModel)imageShare.BindingContext;

            var imageSize = Xamarin.Forms.DependencyService.Get<IFileHelper>().GetImageSize(siteViewModel.Id);

            double ratio = (double)stackLayout.Width / imageSize.Width;
            imageShare.WidthRequest = stackLayout.Width;
            imageShare.HeightRequest = imageSize.Height * ratio;
        }

        /// <summary>
        /// Clearing ListSites first means switching centers replaces the cards instead of appending
        /// to them. Every card is rebuilt from the view models each time this runs.
        /// </summary>
        private void LoadTrainingCenterSites(List<SiteViewModel> sites)
        {

            ListSites.Children.Clear();

            ScrollView scrollBigView = new ScrollView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand};

            StackLayout siteListStackLayout = new StackLayout { Spacing = 20, Margin = new Thickness(0), HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0) };

            foreach (SiteViewModel siteViewModel in sites)
            {
                // One vertical stack per site, in this order: header, optional photo, optional
                // contact row and address row.
                StackLayout scrollView = new StackLayout { Spacing = 0, Margin = new Thickness(0), HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0) };

                // The BindingContext is the site, so the name label's binding resolves against it.
                StackLayout siteDetail = new StackLayout {
                    Spacing = 0,
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(15),
                    BackgroundColor = (Color)Application.Current.Resources["LightBlue"],
                    BindingContext = siteViewModel
                };

                var siteLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    TextColor = Color.White
                };
                siteLabel.SetBinding(Label.TextProperty, "Name");

                siteDetail.Children.Add(siteLabel);
                scrollView.Children.Add(siteDetail);

                // The image is added only when the site has a photo. Its source comes from
                // PhotoSource, and its height is set later by Photo_SizeChanged once the image has
                // a size.
                if (!string.IsNullOrEmpty(siteViewModel.Photo))
                {
                    Image photoStackLayout = new Image { Margin = new Thickness(0), BindingContext = siteViewModel };
                    photoStackLayout.SetBinding(Image.SourceProperty, "PhotoSource");
                    photoStackLayout.SizeChanged += Photo_SizeChanged;
                    scrollView.Children.Add(photoStackLayout);
                }


                // Two equal-width columns: phone always in column 0 and mail always in column 1. A
                // site with only mail therefore shows it in the right half, leaving the left half
                // empty.
                if (siteViewModel.IsMailOrPhone)
                {
                    Grid grid = new Grid { Padding=10, BackgroundColor = (Color)Application.Current.Resources["MediumBlue"] };
                    grid.ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition{ Width=GridLength.Star},
                        new ColumnDefinition{ Width=GridLength.Star}
                    };

  
                    if (siteViewModel.IsPhone)
                    {
                        StackLayout stackLayoutPhoneInfo = new StackLayout { HorizontalOptions = LayoutOptions.Center };

                        Image imagephone = new Image { Margin = new Thickness(0), HeightRequest = 40, Source = "phonewhite.png", BindingContext = siteViewModel };

                        var tapGestureRecognizerPhone = new TapGestureRecognizer();
                        // The command is bound by name, and the image's BindingContext is the
                        // site, so the tap runs that site's PhoneCommand.
                        tapGestureRecognizerPhone.SetBinding(TapGestureRecognizer.CommandProperty, "PhoneCommand");

                        imagephone.GestureRecognizers.Add(tapGestureRecognizerPhone);


                        stackLayoutPhoneInfo.Children.Add(imagephone);
                        // The phone and email texts are assigned once rather than bound, so later
                        // changes to the view model are not shown until the cards are rebuilt.
                        var phoneLabel = new Label { TextColor = Color.White, HorizontalOptions = LayoutOptions.Center, Text = siteViewModel.Phone };
                        stackLayoutPhoneInfo.Children.Add(phoneLabel);

                        grid.Children.Add(stackLayoutPhoneInfo, 0, 0);

                    }

                    if (siteViewModel.IsMail)
                    {
                        StackLayout stackLayoutMailInfo = new StackLayout { HorizontalOptions = LayoutOptions.Center };

                        Image imagemail = new Image { HeightRequest = 40, Margin = new Thickness(0), Source = "mailwhite.png", BindingContext = siteViewModel };

                        var tapGestureRecognizerMail = new TapGestureRecognizer();
                        tapGestureRecognizerMail.SetBinding(TapGestureRecognizer.CommandProperty, "MailCommand");

                        imagemail.GestureRecognizers.Add(tapGestureRecognizerMail);


                        stackLayoutMailInfo.Children.Add(imagemail);
                        var emailLabel = new Label { TextColor = Color.White, HorizontalOptions = LayoutOptions.Center, Text = siteViewModel.Email };
                        stackLayoutMailInfo.Children.Add(emailLabel);

                        grid.Children.Add(stackLayoutMailInfo, 1, 0);


                    }
                    scrollView.Children.Add(grid);
                }

                // The address row is horizontal: the address column expands on the left, and the
                // optional map and route buttons sit at the end.
                StackLayout subSiteDetail = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor= Color.White };

                StackLayout siteAddressGps = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand, Margin = new Thickness(15, 15, 10, 10) };
                var siteLabelAddress = new Label { TextColor = (Color)Application.Current.Resources["LightBlue"], Text = siteViewModel.Address };
                siteAddressGps.Children.Add(siteLabelAddress);
                var siteLabelZipCodeCity = new Label { TextColor = (Color)Application.Current.Resources["LightBlue"], Text = siteViewModel.ZipCodeCity };
                siteAddressGps.Children.Add(siteLabelZipCodeCity);
                // The state line is shown only when State is non-empty, while address and zip/city
                // lines are always added, even if empty.
                if (!string.IsNullOrEmpty(siteViewModel.State))
                {
                    var siteLabelState = new Label { TextColor = (Color)Application.Current.Resources["LightBlue"], Text = siteViewModel.State };
                    siteAddressGps.Children.Add(siteLabelState);
                }
                subSiteDetail.Children.Add(siteAddressGps);

                // The "Site map" button runs the site's PdfCommand. It is present only for sites
                // where IsPdf is true.
                if (siteViewModel.IsPdf)
                {
                    StackLayout stackLayoutImagePinLocation = new StackLayout { HorizontalOptions = LayoutOptions.End, WidthRequest = 80, MinimumWidthRequest = 80, Margin = new Thickness(10, 15, 10, 10) };

                    Image imagePin = new Image { HeightRequest = 40, HorizontalOptions = LayoutOptions.Center, Source = "sitemap.png", BindingContext = siteViewModel };

                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "PdfCommand");

                    imagePin.GestureRecognizers.Add(tapGestureRecognizer);


                    stackLayoutImagePinLocation.Children.Add(imagePin);
                    var siteLabelPinLocation = new Label { TextColor = (Color)Application.Current.Resources["LightBlue"], HorizontalOptions = LayoutOptions.Center, Text = "Site map" };
                    stackLayoutImagePinLocation.Children.Add(siteLabelPinLocation);

                    subSiteDetail.Children.Add(stackLayoutImagePinLocation);
                }

                // This block is built only when IsGeoLoc is true. The IsVisible bindings inside it
                // then hide the icon and label if the flag later turns false, without rebuilding
                // the card.
                if (siteViewModel.IsGeoLoc)
                {
                    StackLayout stackLayoutGps = new StackLayout { HorizontalOptions = LayoutOptions.End, WidthRequest = 90, MinimumWidthRequest = 90, Margin = new Thickness(10, 15, 10, 10) };

                    Image imageGps = new Image { HeightRequest = 40, HorizontalOptions = LayoutOptions.Center, Source = "route.png", BindingContext = siteViewModel };

                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "GeoLocCommand");

                    imageGps.GestureRecognizers.Add(tapGestureRecognizer);
                    imageGps.SetBinding(IsVisibleProperty, "IsGeoLoc");

                    stackLayoutGps.Children.Add(imageGps);
                    var siteLabelGps = new Label { TextColor = (Color)Application.Current.Resources["LightBlue"], HorizontalOptions = LayoutOptions.Center, Text = "Route" };
                    siteLabelGps.SetBinding(IsVisibleProperty, "IsGeoLoc");
                    stackLayoutGps.Children.Add(siteLabelGps);

                    subSiteDetail.Children.Add(stackLayoutGps);
                }

                scrollView.Children.Add(subSiteDetail);
                siteListStackLayout.Children.Add(scrollView);
            }

            // All cards share one scroll view, which becomes the only child of ListSites.
            scrollBigView.Content = siteListStackLayout;
            ListSites.Children.Add(scrollBigView);
        }
    }
}
