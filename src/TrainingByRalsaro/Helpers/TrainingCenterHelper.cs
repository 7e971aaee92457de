/*
 * Reads the stored site information file and flattens the training centers of every company into
 * one list, in file order; a missing file gives an empty list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Forms;
using TrainingByRalsaro.Enums;
using TrainingByRalsaro.Models;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Helpers
{
    public class TrainingCenterHelper
    {
        public static List<TrainingCenterViewModel> GetAllTrainingCenters()
        {
            var listSites = new List<TrainingCenterViewModel>();

            if (DependencyService.Get<IFileHelper>().Exists(ApplicationFiles.SitesInfo.ToString()))
            {
                string jsonSites = DependencyService.Get<IFileHelper>().LoadText(ApplicationFiles.SitesInfo.ToString());
                var companies = JsonConvert.DeserializeObject<List<CompanyInfoModel>>(jsonSites);
                // Inactive centers are included here; callers such as
                // SubscriptionHelper.SetTCNames filter on IsActive themselves.
                foreach (var company in companies)
                {
                    foreach (var tc in company.TrainingCenters)
                    {
                        listSites.Add(tc);
                    }
                }
            }

            return listSites;
        }
    }
}
