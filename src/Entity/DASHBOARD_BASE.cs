/*
 * Base entity holding a lifecycle state and optional creation and modification timestamps.
 */
using LANDANIX.Module.Dashboard.Model.Enums;

namespace LANDANIX.Module.Dashboard.Entity
{
    public class DASHBOARD_BASE
    {
        public EntityState STATE { get; set; }

        public DateTime? CREATE_AT { get; set; }

        public DateTime? MODIFIED_AT { get; set; }
    }
}
