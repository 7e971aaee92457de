/*
 * Exposes a fixed set of app-wide colors as static fields, each read by key from the application's
 * resource dictionary and cast to Color.
 */
using Xamarin.Forms;

namespace TrainingByRalsaro.Helpers
{
   public class ColorHelper
   {
       public ColorHelper()
       {
            
       }

       /// <summary>
       /// Static initializers run no later than the first use of any field here, so
       /// Application.Current and every one of these resource keys must already exist by then, or
       /// the type fails to initialize.
       /// </summary>
       public static Color Normal = (Color)Application.Current.Resources["MediumBlue"];
       public static Color Orange = (Color)Application.Current.Resources["Orange"];
       public static Color Yellow = (Color)Application.Current.Resources["MediumYellow"];
       public static Color StatusOK = (Color)Application.Current.Resources["StatusOKColor"];
       public static Color StatusKO = (Color)Application.Current.Resources["StatusKOColor"];
       public static Color MediumGray = (Color)Application.Current.Resources["MediumGray"];
       public static Color StrongBlue = (Color)Application.Current.Resources["StrongBlue"];
   }
}
