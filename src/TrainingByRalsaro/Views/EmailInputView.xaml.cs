/*
 * Builds a pop-up style prompt whose title, description, placeholder, button captions and
 * validation message are all set once by the constructor. Clicks on the two buttons are forwarded
 * to caller-assigned handler properties, with this view as the sender. Every edit to the entry is
 * copied into TextInputResult, so callers read the typed text from there when a button fires. The
 * validation label's visibility follows the bindable IsValidationLabelVisible property, and its
 * text can be replaced later.
 */
using System;
using Xamarin.Forms;

namespace TrainingByRalsaro.Views {
    
    
    /// <summary>
    ///  Custom View class to display an "input fields" pop-up alert to user
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class EmailInputView : global::Xamarin.Forms.ContentView {
        
        /// <summary>
        ///  bindable IsVisible property for the bottom validation text label 
        /// </summary>
        public static readonly global::Xamarin.Forms.BindableProperty IsValidationLabelVisibleProperty = global::Xamarin.Forms.BindableProperty.Create("IsValidationLabelVisible", typeof(bool), typeof(EmailInputView), false, validateValue: null, propertyChanged: ((global::Xamarin.Forms.BindableObject bindable, object value, object newValue) => {
                    // Runs only when the stored value actually changes, and copies the new bool
                    // straight onto the label's visibility.
                    if (((bool)(newValue))) {
                        ((EmailInputView)(bindable)).ValidationLabel.IsVisible = true;
                    }
                    else {
                        ((EmailInputView)(bindable)).ValidationLabel.IsVisible = false;
                    }
                }));
        
        /// <summary>
        /// A plain delegate property rather than an event, so assigning it replaces any earlier
        /// handler.
        /// </summary>
        public System.EventHandler OKButtonEventHandler { get; set; }

        public System.EventHandler CancelButtonEventHandler { get; set; }
        
        /// <summary>
        /// Stays null until the user first edits the entry.
        /// </summary>
        public string TextInputResult { get; set; }

        public EmailInputView(string titleText, string descriptionText, string placeHolderText, string okButtonText, string cancelButtonText, string validationLabelText) {
            // Must run first, because the named label, entry and button fields are created by
            // InitializeComponent.
            this.InitializeComponent();
            this.TitleLabel.Text = titleText;
            this.DescriptionLabel.Text = descriptionText;
            this.InputEntry.Placeholder = placeHolderText;
            this.OkButton.Text = okButtonText;
            this.CancelButton.Text = cancelButtonText;
            this.ValidationLabel.Text = validationLabelText;
            
            this.OkButton.Clicked += OKButton_Clicked;
            this.CancelButton.Clicked += CancelButton_Clicked;
            this.InputEntry.TextChanged += InputEntry_TextChanged;
        }

        public void SetValidationText(string validationLabelText) {
            this.ValidationLabel.Text = validationLabelText;
        }

        private void OKButton_Clicked(object sender, EventArgs e) {
            // If no handler has been assigned, the click is ignored.
            this.OKButtonEventHandler?.Invoke(this, e);
        }

        private void CancelButton_Clicked(object sender, EventArgs e) {
            this.CancelButtonEventHandler?.Invoke(this, e);
        }
        
        private void InputEntry_TextChanged(object sender, TextChangedEventArgs e) {
            // Reads the entry itself rather than the event arguments, keeping the latest text
            // after every keystroke.
            this.TextInputResult = this.InputEntry.Text;
        }

        /// <summary>
        ///  bindable property that can be set from other objects (View or ViewModel)
        ///  which toggles the visibility of the validation text of the alert. 
        /// </summary>
        public bool IsValidationLabelVisible {
            get {
                return ((bool)(this.GetValue(IsValidationLabelVisibleProperty)));
            }
            // Going through SetValue lets bindings update this value and triggers the visibility
            // callback above.
            set {
                this.SetValue(IsValidationLabelVisibleProperty, value);
            }
        }
    }
}
