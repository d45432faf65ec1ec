/*
 * Base reply fields shared by CDN and mark-check responses: code and description.
 */
namespace PeltaFen.Model
{
    [Serializable]
    public class Entity
    {
        public int code { get; set; }
        public string description { get; set; }
    }
}
