using System;
using System.IO;
using System.Windows.Input;
using Newtonsoft.Json;
using TrainingByRalsaro.Helpers;
using Xamarin.Forms;

namespace TrainingByRalsaro.ViewModels
{
    /// <summary>
    /// A site of a training centre: address, contacts, photo, site map (pdf) and position.
    /// </summary>
    public class SiteViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SiteViewModel"/> class.
        /// </summary>
        public SiteViewModel()
        {
            PhoneCommand = new Command(() => DependencyService.Get<IPhoneHelper>().Call(Phone));
            MailCommand = new Command(() => DependencyService.Get<IMailHelper>().Send(Email));
            PdfCommand = new Command(() => DependencyService.Get<IFileHelper>().LoadPdf($"{Id}.pdf", Name));
            GeoLocCommand = new Command(() => DependencyService.Get<IMapHelper>().OpenMap(Latitude.Value, Longitude.Value, Name));
        }

        /// <summary>
        /// Gets or sets the id (also the name of the photo file; the site map is "{Id}.pdf").
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the version number of the site data.
        /// </summary>
        public int VersionNumber { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the photo in base 64 (emptied once saved to its file).
        /// </summary>
        public string Photo { get; set; }

        /// <summary>
        /// Gets the photo to show: the base 64 one, else its file.
        /// </summary>
        [JsonIgnore]
        public ImageSource PhotoSource
        {
            get
            {
                if (!string.IsNullOrEmpty(Photo))
                {
                    byte[] bytes = Convert.FromBase64String(Photo);
                    return ImageSource.FromStream(() => new MemoryStream(bytes));
                }

                if (!string.IsNullOrEmpty(Id) && DependencyService.Get<IFileHelper>().Exists(Id))
                {
                    return DependencyService.Get<IFileHelper>().LoadImage(Id);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets the site map pdf in base 64 (emptied once saved to its file).
        /// </summary>
        public string PdfFile { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the site has a site map pdf.
        /// </summary>
        public bool IsPdf { get; set; }

        /// <summary>
        /// Gets or sets the phone number.
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// Gets or sets the e-mail address.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the zip code.
        /// </summary>
        public string ZipCode { get; set; }

        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        public decimal? Latitude { get; set; }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        public decimal? Longitude { get; set; }

        /// <summary>
        /// Gets the zip code and the city.
        /// </summary>
        [JsonIgnore]
        public string ZipCodeCity
        {
            get { return $"{ZipCode} {City}".Trim(); }
        }

        /// <summary>
        /// Gets a value indicating whether the site has a phone number.
        /// </summary>
        [JsonIgnore]
        public bool IsPhone
        {
            get { return !string.IsNullOrEmpty(Phone); }
        }

        /// <summary>
        /// Gets a value indicating whether the site has an e-mail address.
        /// </summary>
        [JsonIgnore]
        public bool IsMail
        {
            get { return !string.IsNullOrEmpty(Email); }
        }

        /// <summary>
        /// Gets a value indicating whether the site has a phone number or an e-mail address.
        /// </summary>
        [JsonIgnore]
        public bool IsMailOrPhone
        {
            get { return IsMail || IsPhone; }
        }

        /// <summary>
        /// Gets a value indicating whether the site has a position.
        /// </summary>
        [JsonIgnore]
        public bool IsGeoLoc
        {
            get { return Latitude.HasValue && Longitude.HasValue; }
        }

        /// <summary>
        /// Gets a value indicating whether the site has a site map or a position.
        /// </summary>
        [JsonIgnore]
        public bool IsMapOrRoute
        {
            get { return IsPdf || IsGeoLoc; }
        }

        /// <summary>
        /// Gets the command that calls the site.
        /// </summary>
        [JsonIgnore]
        public ICommand PhoneCommand { get; }

        /// <summary>
        /// Gets the command that writes a mail to the site.
        /// </summary>
        [JsonIgnore]
        public ICommand MailCommand { get; }

        /// <summary>
        /// Gets the command that opens the site map.
        /// </summary>
        [JsonIgnore]
        public ICommand PdfCommand { get; }

        /// <summary>
        /// Gets the command that opens the map at the site.
        /// </summary>
        [JsonIgnore]
        public ICommand GeoLocCommand { get; }
    }
}
