/*
 * Category request bodies. Update reuses the create fields and adds the target ID, while the
 * single-item input carries only an ID.
 */
using System.ComponentModel.DataAnnotations;

namespace LANDANIX.Module.Dashboard.Model.Dto
{
    public class CreateCategoryInput
    {
        public string ? ParentId { get; set; }
        public string CategoryName { get; set; }
        public string Description { get; set; }
    }

    public class SingleCategoryInput
    {
        public string ID { get; set; }
    }

    public class UpdateCategoryInput: CreateCategoryInput
    {
        public string ID { get; set; }
    }

}
