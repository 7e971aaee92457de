namespace TrainingByRalsaro.Communication
{
    /// <summary>
    /// Answer of the MyControlTower web service: its type and message.
    /// </summary>
    /// <typeparam name="TApiResponseType">The type of the response type (int or Enums.MctResponseTypeEnum).</typeparam>
    public interface IMctApiResponse<TApiResponseType>
    {
        /// <summary>
        /// Gets or sets the response type (0 = success).
        /// </summary>
        TApiResponseType ResponseType { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        string Message { get; set; }
    }
}
