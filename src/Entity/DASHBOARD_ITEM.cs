/*
 * Entity row for a dashboard, holding its layout as raw bytes beside its name, display name and
 * type; version and category may be null.
 */
namespace LANDANIX.Module.Dashboard.Entity
{
    public class DASHBOARD_ITEM : DASHBOARD_BASE
    {
        public string ID { get; set; }

        public string NAME { get; set; }

        public byte[] LAYOUT_DATA { get; set; }

        public string DASHBOARD_TYPE { get; set; }

        public string? VERSION { get; set; }

        public string DISPLAY_NAME { get; set; }

        public string? CATEGORY { get; set; }
    }
}
