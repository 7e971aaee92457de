namespace TrainingByRalsaro.Helpers
{
    /// <summary>
    /// Maps (platform implementation: MapHelper).
    /// </summary>
    public interface IMapHelper
    {
        /// <summary>
        /// Opens the map application at the specified position.
        /// </summary>
        void OpenMap(decimal latitude, decimal longitude, string site = "");
    }
}
