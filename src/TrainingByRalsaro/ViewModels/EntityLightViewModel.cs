/*
 * Orders entities by Code with culture-sensitive string.Compare, where a null Code sorts before
 * any non-null one.
 */
namespace TrainingByRalsaro.ViewModels
{
    public class EntityLightViewModel : System.IComparable<EntityLightViewModel>
    {      
        public int? Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }

        public int CompareTo(EntityLightViewModel obj)
        {
            return string.Compare(Code, obj.Code);
        }
    }
}
