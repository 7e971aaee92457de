namespace TrainingByRalsaro.Models
{
    /// <summary>
    /// Body of a request to the MyControlTower web service: { "Model": ... }.
    /// </summary>
    /// <typeparam name="T">The type of the model.</typeparam>
    public class MctRequestHttpModel<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MctRequestHttpModel{T}"/> class.
        /// </summary>
        /// <param name="model">The model sent.</param>
        public MctRequestHttpModel(T model)
        {
            Model = model;
        }

        /// <summary>
        /// Gets or sets the model sent.
        /// </summary>
        public T Model { get; set; }
    }
}
