// Stand-in for Xamarin.Forms.Platform.Android (FormsAppCompatActivity) and Xamarin.Forms.Forms.Init: the activity
// that hosts a Xamarin.Forms Application and forwards the activity's life cycle and back key to it.
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>Initialises Xamarin.Forms for the activity: the platform is Android.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            // The activity and bundle are ignored in this stub, unlike Xamarin.Forms, which keeps
            // the activity as its context and sets up the Android platform.
            Device.SetRuntimePlatform(Device.Android);
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The activity that shows a Xamarin.Forms application.</summary>
    public class FormsAppCompatActivity : Activity
    {
        private Xamarin.Forms.Application _application;
        private bool _paused;

        /// <summary>Makes the application current, shows its MainPage and starts it.</summary>
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            _application = application ?? throw new System.ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.SetCurrentApplication(application);
            application.SendStart();
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (_application != null && !_paused)
            {
                _paused = true;
                _application.SendSleep();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_application != null && _paused)
            {
                _paused = false;
                _application.SendResume();
            }
        }

        /// <summary>The back key: the top modal page, else the main page, handles it; otherwise the activity closes.</summary>
        public override void OnBackPressed()
        {
            var mainPage = _application?.MainPage;
            if (mainPage != null)
            {
                var modals = mainPage.Navigation.ModalStack;
                if (modals.Count > 0)
                {
                    var top = modals[modals.Count - 1];
                    if (!top.SendBackButtonPressed())
                        mainPage.Navigation.PopModalAsync();
                    return;
                }
                if (mainPage.SendBackButtonPressed())
                    return;
            }
            base.OnBackPressed();
        }
    }
}
