/*
 * A plain id and name pair. With no attributes, serializers use the property names as keys.
 */
namespace MelbeZa.Model
{
    public class CollectionStatus
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
