/*
 * Entity row for a category: ID, required PROJECT, and optional name, description, parent ID and
 * sort number.
 */
namespace LANDANIX.Module.Dashboard.Entity
{
    public class DASHBOARD_CATEGORY : DASHBOARD_BASE
    {
        public string ID { get; set; }

        public string? NAME { get; set; }

        public string PROJECT { get; set; }

        public string? DESCRIPTION { get; set; }

        public string? PARENT_ID { get; set; }

        public int? SORT { get; set; }
    }
}
