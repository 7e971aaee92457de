/*
 * Shows the training centers of each company in ListCompanyInfoModel as collapsible sections, and
 * each section lists its sites with a photo, contact icons, an address and map/route links. The
 * list arrives through a MessagingCenter message and is only stored there. The page is rebuilt in
 * OnAppearing, and on later appearances again after two seconds. RefreshSites replaces the named
 * Content layout with a freshly built scroll view, and OnDisappearing puts the loading indicator
 * back so the next appearance starts from it. Tapping a center header toggles its site blocks and
 * records the center code in ListCodeTCOpen, which RefreshSites reads so expanded centers stay
 * expanded after each rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using TrainingByRalsaro.Helpers;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TrainingByRalsaro.Views.Phone
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteInfoPage : BaseContentPage
    {
        #region Constructor

        /// <summary>
        /// Keeps a reference to the loading indicator so OnDisappearing can re-add it after
        /// RefreshSites has cleared Content and dropped it from the tree.
        /// </summary>
        private StackLayout _stackLayoutLoading;
        /// <summary>
        /// Data rendered by RefreshSites, set by the RefreshSiteInfo message callback; while it is
        /// null, RefreshSites builds nothing and the loading layout stays.
        /// </summary>
        public List<CompanyInfoModel> ListCompanyInfoModel { get; set; }
        /// <summary>
        /// Separates the first OnAppearing from later ones, which add the delayed second rebuild.
        /// </summary>
        private bool IsFirstAppearing { get; set; } = true;
        /// <summary>
        /// Codes of the training centers currently expanded; it lives on the page instance, so it
        /// outlasts each rebuild and each disappear/appear cycle.
        /// </summary>
        private List<string> ListCodeTCOpen { get; set; } = new List<string>();

        public SiteInfoPage()
        {
            InitializeComponent();

            Title = "Site Info";

            // The callback only stores the list and does not redraw; the new list shows at the
            // next RefreshSites call, made from OnAppearing or RefreshSitesAsync.
            MessagingCenter.Subscribe<List<CompanyInfoModel>>(this, Enums.MessagingCenterKey.RefreshSiteInfo.ToString(), (listCompanyInfoModel) =>
            {
                ListCompanyInfoModel = listCompanyInfoModel;
            });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Captured on each appearance because LoadingIndicator is a child of Content that
            // RefreshSites removes.
            _stackLayoutLoading = LoadingIndicator;

            LoadingIndicator.IsVisible = true;

            // The analytics call and the short pause run on a worker thread while the loading
            // indicator is visible; the rebuild itself is posted back to the main thread, where
            // views must be built and attached.
            await Task.Run(async () =>
            {
                DependencyService.Get<IGoogleAnalyticsHelper>().TrackPage(Enums.TrackingPage.SiteInfo.GetStringValue());

                var tcs = new TaskCompletionSource<bool>();
                // The rebuild is posted only after 0.3 s, so the indicator stays on screen for at
                // least that long.
                await Task.Delay(TimeSpan.FromSeconds(.3));
                Device.BeginInvokeOnMainThread(() => 
                {
                    RefreshSites(ListCompanyInfoModel);
                });
                return tcs.Task;
            });

            // Dans le cas où l'utilisateur quitte la page, si il revient sur le manage profil pour ajouter un centre complétement nouveau, 
            // l'OnAppearing s'exécute avant le MessagingCenter subscribe de "RefreshSiteInfo" qui met à jour la liste de ListCompanyInfoModel
            if (!IsFirstAppearing)
            {
                await RefreshSitesAsync();
            }

            // Cleared after the first pass, so every later appearance also performs the delayed
            // rebuild.
            IsFirstAppearing = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // x:Name "Content" hides Page.Content: put the loading indicator back in the named layout.
            Content.Children.Clear();
            // After this, Content holds only the loading layout, so the page shows the indicator
            // until the next RefreshSites replaces it.
            Content.Children.Add(_stackLayoutLoading);
        }

        private async Task RefreshSitesAsync()
        {
            // Waits two seconds and then reads ListCompanyInfoModel as it is at that moment, so a
            // list stored by the message callback during the wait is the one rendered.
            await Task.Delay(2000);
            Device.BeginInvokeOnMainThread(() =>
            {
                RefreshSites(ListCompanyInfoModel);
            });
        }

        private void RefreshSites(List<CompanyInfoModel> listCompanyInfoModel)
        {
            // A null list leaves Content unchanged, so the loading layout or the earlier content
            // stays on screen.
            if (listCompanyInfoModel == null)
            {
                return;
            }

            ScrollView scroll = new ScrollView();
            StackLayout entireSecondStackLayout = new StackLayout() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(15, 15, 15, 15), Spacing = 10 };

            // Each center gets its own StackLayout: child 0 is the header and children 1..n are
            // the site blocks, one per site ordered by name. OnOpenCloseTC relies on this shape.
            // Centers are sorted by name within each company, and companies keep their list order.
            foreach (var companyInfoModel in listCompanyInfoModel)
            {
                foreach (var trainingCenter in companyInfoModel.TrainingCenters.OrderBy(o => o.Name))
                {
                    StackLayout secondStackLayout = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 0 };

                    secondStackLayout.Children.Add(GetTCHeader(trainingCenter));

                    // Sites start visible only if the center's code is in ListCodeTCOpen, which
                    // restores the expand state across rebuilds; e.g. after expanding center "A"
                    // and leaving, the rebuilt page shows A's sites again.
                    bool isVisible = ListCodeTCOpen.Exists((o) => { return o == trainingCenter.Code; });

                    foreach (var site in trainingCenter.Sites.OrderBy(o => o.Name))
                    {
                        secondStackLayout.Children.Add(GetSite(site, isVisible));
                    }

                    entireSecondStackLayout.Children.Add(secondStackLayout);
                }
            }

            scroll.Content = entireSecondStackLayout;
            LoadingIndicator.IsVisible = true;

            // Swapping the children removes the loading indicator from the tree and shows the
            // scroll view in its place.
            this.Content.Children.Clear();
            this.Content.Children.Add(scroll);
        }

        private StackLayout GetTCHeader(TrainingCenterViewModel trainingCenter)
        {
            StackLayout stackLayoutParent = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 10, 15, 10),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["LightBlue"]
            };

            // CommandParameter carries the center code into TappedEventArgs.Parameter, which
            // OnOpenCloseTC uses to update ListCodeTCOpen; the header this recognizer is attached
            // to becomes the tap sender.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnOpenCloseTC;
            tapGestureRecognizer.CommandParameter = trainingCenter.Code;
            stackLayoutParent.GestureRecognizers.Add(tapGestureRecognizer);

            Label label = new Label()
            {
                Text = trainingCenter.Name,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.White
            };

            stackLayoutParent.Children.Add(label);

            // Icons are added only for centers with sites, so a header with sites has three
            // children (label, open, close) and any other header has one; OnOpenCloseTC uses that
            // count to ignore empty centers.
            if (trainingCenter.Sites != null && trainingCenter.Sites.Count > 0)
            {
                bool isVisible = ListCodeTCOpen.Exists((o) => { return o == trainingCenter.Code; });

                // The open icon shows while collapsed and the close icon while expanded, so
                // exactly one of the pair is visible.
                Image imgOpen = new Image { WidthRequest = 18, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, IsVisible = !isVisible, Source = ImageSource.FromFile("open.png") };
                Image imgClose = new Image { WidthRequest = 18, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, IsVisible = isVisible, Source = ImageSource.FromFile("close.png") };

                stackLayoutParent.Children.Add(imgOpen);
                stackLayoutParent.Children.Add(imgClose);
            }

            return stackLayoutParent;
        }

        private void OnOpenCloseTC(object sender, EventArgs e)
        {
            // The sender is the header built by GetTCHeader, since the recognizer was attached to
            // it.
            StackLayout stackLayout = sender as StackLayout;

            // More than one child means the open/close icons exist at indexes 1 and 2; for a
            // center without sites the tap does nothing.
            if (stackLayout.Children.Count > 1)
            {
                Image imgOpen = stackLayout.Children[1] as Image;
                Image imgClose = stackLayout.Children[2] as Image;

                imgOpen.IsVisible = !imgOpen.IsVisible;
                imgClose.IsVisible = !imgClose.IsVisible;

                // The header's parent is the center StackLayout from RefreshSites, and starting at
                // index 1 skips the header. E.g. a center with 3 sites has children [header, s1,
                // s2, s3], so i runs from 1 to 3 and all three sites switch between shown and
                // hidden.
                var listView = ((StackLayout)stackLayout.Parent).Children;

                for (int i = 1; i < listView.Count; i++)
                {
                    View element = listView[i];
                    element.IsVisible = !element.IsVisible;
                }

                // The open icon is hidden exactly when the center has just been expanded, so its
                // code is added; collapsing removes it. This keeps ListCodeTCOpen in step with
                // what RefreshSites will restore.
                if (!imgOpen.IsVisible)
                {
                    ListCodeTCOpen.Add((e as TappedEventArgs).Parameter as string);
                }
                else
                {
                    ListCodeTCOpen.Remove((e as TappedEventArgs).Parameter as string);
                }
            }
        }

        private StackLayout GetSite(SiteViewModel site, bool isVisible)
        {
            // BindingContext is the site view model and is inherited by every child, so each
            // SetBinding below (name, photo, commands, flags) resolves against that SiteViewModel.
            StackLayout secondStackLayout = new StackLayout() {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BindingContext = site, 
                Spacing = 0,
                IsVisible = isVisible,
                BackgroundColor = (Color)Application.Current.Resources["MediumBlue"]
            };

            StackLayout stacklayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(15, 10, 15, 10),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["MediumBlue"]
            };

            Label label = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.White
            };
            label.SetBinding(Label.TextProperty, "Name");

            Image image = new Image() { Margin = new Thickness(0) };
            
            image.SetBinding(Image.SourceProperty, "PhotoSource");
            // The photo is sized in Photo_SizeChanged once it is laid out, because its height
            // depends on the block's width.
            image.SizeChanged += Photo_SizeChanged;
            
            // Two equal star columns hold phone (column 0) and mail (column 1); the whole row
            // hides when IsMailOrPhone is false, and each icon also hides by its own flag.
            Grid gridMenu = new Grid()
            {
                Padding = new Thickness(10),
                BackgroundColor = (Color)Application.Current.Resources["MediumBlue"],
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = GridLength.Star },
                    new ColumnDefinition() { Width = GridLength.Star }
                }
            };
            gridMenu.SetBinding(Grid.IsVisibleProperty, "IsMailOrPhone");
            
            Image imageCall = new Image() { Margin = new Thickness(0), HeightRequest = 33, Source = "phonewhite.png" };

            TapGestureRecognizer callTapGestureRecognizer = new TapGestureRecognizer();
            // Tapping runs the site's PhoneCommand; the mail, map and route icons below do the
            // same with MailCommand, PdfCommand and GeoLocCommand.
            callTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "PhoneCommand");
            imageCall.GestureRecognizers.Add(callTapGestureRecognizer);

            imageCall.SetBinding(Image.IsVisibleProperty, "IsPhone");
            gridMenu.Children.Add(imageCall, 0, 0);

            Image imageMail = new Image() { Margin = new Thickness(0), HeightRequest = 33, Source = "mailwhite.png" };

            TapGestureRecognizer mailTapGestureRecognizer = new TapGestureRecognizer();
            mailTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "MailCommand");
            imageMail.GestureRecognizers.Add(mailTapGestureRecognizer);

            imageMail.SetBinding(Image.IsVisibleProperty, "IsMail");
            gridMenu.Children.Add(imageMail, 1, 0);

            StackLayout stackLayout = new StackLayout()
            {
                Padding = new Thickness(10),
                BackgroundColor = Color.White
            };

            Label labelAddress = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)Application.Current.Resources["LightBlue"]
            };

            labelAddress.SetBinding(Label.TextProperty, "Address");
            stackLayout.Children.Add(labelAddress);

            StackLayout secondStackLayoutForZipAndCity = new StackLayout() { Orientation = StackOrientation.Horizontal };
            
            Label labelZipCode = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)Application.Current.Resources["LightBlue"]
            };

            labelZipCode.SetBinding(Label.TextProperty, "ZipCode");
            secondStackLayoutForZipAndCity.Children.Add(labelZipCode);

            Label labelCity = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)Application.Current.Resources["LightBlue"]
            };

            labelCity.SetBinding(Label.TextProperty, "City");
            secondStackLayoutForZipAndCity.Children.Add(labelCity);

            stackLayout.Children.Add(secondStackLayoutForZipAndCity);

            // Map and route share another two-column grid, shown only when IsMapOrRoute is true;
            // the map column follows IsPdf and the route column follows IsGeoLoc.
            Grid thirdStackLayout = new Grid()
            {
                Padding = new Thickness(0, 10, 0, 10),
                BackgroundColor = Color.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = GridLength.Star },
                    new ColumnDefinition() { Width = GridLength.Star }
                }
            };
            thirdStackLayout.SetBinding(Grid.IsVisibleProperty, "IsMapOrRoute");

            StackLayout fourthStackLayoutForMap = new StackLayout();
            
            Image imagePdf = new Image() { Margin = new Thickness(0), HeightRequest = 33, Source = "sitemap.png" };

            TapGestureRecognizer mapTapGestureRecognizer = new TapGestureRecognizer();
            mapTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "PdfCommand");
            imagePdf.GestureRecognizers.Add(mapTapGestureRecognizer);

            fourthStackLayoutForMap.SetBinding(Grid.IsVisibleProperty, "IsPdf");
            fourthStackLayoutForMap.Children.Add(imagePdf);

            Label labelMap = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)Application.Current.Resources["LightBlue"],
                Text = "Map"
            };
            fourthStackLayoutForMap.Children.Add(labelMap);

            thirdStackLayout.Children.Add(fourthStackLayoutForMap, 0, 0);

            StackLayout secondStackLayoutForRoute = new StackLayout();
            
            Image imageRoute = new Image() { Margin = new Thickness(0), HeightRequest = 33, Source = "route.png" };

            TapGestureRecognizer routeTapGestureRecognizer = new TapGestureRecognizer();
            routeTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "GeoLocCommand");
            imageRoute.GestureRecognizers.Add(routeTapGestureRecognizer);

            secondStackLayoutForRoute.SetBinding(Grid.IsVisibleProperty, "IsGeoLoc");
            secondStackLayoutForRoute.Children.Add(imageRoute);

            Label labelRoute = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = (Color)Application.Current.Resources["LightBlue"],
                Text = "Route"
            };
            secondStackLayoutForRoute.Children.Add(labelRoute);

            thirdStackLayout.Children.Add(secondStackLayoutForRoute, 1, 0);
                   
            stackLayout.Children.Add(thirdStackLayout);

            stacklayout.Children.Add(label);

            // Block order is name bar, photo, contact icons, then the white address panel holding
            // the address, the zip/city row and the map/route grid.
            secondStackLayout.Children.Add(stacklayout);
            secondStackLayout.Children.Add(image);
            secondStackLayout.Children.Add(gridMenu);
            secondStackLayout.Children.Add(stackLayout);

            return secondStackLayout;
        }

        private void Photo_SizeChanged(object sender, EventArgs e)
        {
            Image imageView = (Image)sender;
            // The parent is the site block from GetSite, and its width sets the photo width.
            StackLayout stackLayout = (StackLayout)imageView.Parent;
            SiteViewModel siteViewModel = (SiteViewModel)imageView.BindingContext;

            // The native image size is looked up by the site's Id through the platform file
            // helper.
            var size = DependencyService.Get<IFileHelper>().GetImageSize(siteViewModel.Id);
            // Scales the height by the parent width over the native width to keep the aspect
            // ratio; e.g. a 1200×800 photo in a 360-wide block gives ratio 0.3, width 360 and
            // height 240. Since the result depends only on the parent width and the stored size, a
            // SizeChanged raised by these requests sets the same values again.
            var ratio = stackLayout.Width / size.Width;

            imageView.WidthRequest = stackLayout.Width;
            imageView.HeightRequest = size.Height * ratio;
        }

        #endregion
    }
}
