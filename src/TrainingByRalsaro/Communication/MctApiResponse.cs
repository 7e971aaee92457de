/*
 * Generic response wrapper that pairs a response-type value with an optional message and a payload
 * of type T. The parameterless constructor leaves all three at their defaults.
 */
namespace TrainingByRalsaro.Communication
{
    public class MctApiResponse<T, TApiResponseType> : IMctApiResponse<TApiResponseType>
    {
        public MctApiResponse()
        {

        }

        public MctApiResponse(TApiResponseType apiResponseType, T data, string message = null)
        {
            ResponseType = apiResponseType;
            Data = data;
            Message = message;
        }
        public TApiResponseType ResponseType { get; set; }

        public string Message { get; set; }

        public T Data { get; set; }

        /// <summary>
        /// Sets the message and response type together and leaves Data as it was.
        /// </summary>
        public void SetMessage(TApiResponseType respType, string msg)
        {
            Message = msg;
            ResponseType = respType;
        }
    }
}
