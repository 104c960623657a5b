/*
 * Carries one product group for display, with a selection flag and a label that puts the parent
 * group's name first when there is one.
 */
namespace MelbeZa.Model
{
    public class ProductGroupDTO
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string ParentName { get; set; }
        public string IconBackground { get; set; }
        public string IconContent { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>
        /// ParentName "Drinks" and Name "Tea" give "Drinks - Tea"; a null or empty ParentName
        /// yields just Name.
        /// </summary>
        public string FParentAndName
        {
            get
            {
                if (ParentName != null && ParentName.Length > 0)
                {
                    return string.Format("{0} - {1}", ParentName, Name);
                }
                else
                {
                    return Name;
                }
            }
        }
    }
}
