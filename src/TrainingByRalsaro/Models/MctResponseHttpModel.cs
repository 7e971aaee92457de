using TrainingByRalsaro.Communication;

namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// Answer of the MyControlTower web service whose response type is a <see cref="Enums.MctResponseTypeEnum"/>:
    /// { "ResponseType": 0, "Message": null, "Data": ... }.
    /// </summary>
    /// <typeparam name="T">The type of the data.</typeparam>
    public class MctResponseHttpModel<T> : MctApiResponse<T, Enums.MctResponseTypeEnum>
    {
    }
}
