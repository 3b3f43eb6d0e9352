/*
 * Hooks DashboardControllerBase into the example app by passing it the view service that
 * dependency injection supplies.
 */
using LANDANIX.Module.Dashboard.Service;
using LANDANIX.Module.Dashboard.Views;

namespace LANDANIX.Module.Dashboard.Example
{
    public class DashboardController : DashboardControllerBase
    {
        public DashboardController(IDashboardViewServie service) : base(service)
        {
        }
    }
}
