/*
 * Entity row for a parameter: label, type, parameter and value types and default value are
 * non-nullable, while the source bytes, data source ID and remark may be null.
 */
namespace LANDANIX.Module.Dashboard.Entity
{
    public class DASHBOARD_PARAMETER_ITEM : DASHBOARD_BASE
    {
        public string ID { get; set; }

        public string LABEL { get; set; }

        public byte[]? SOURCE { get; set; }

        public string? DATA_SOURCE_ID { get; set; }

        public string TYPE { get; set; }

        public string DEFAULT_VALUE { get; set; }

        public string? REMARK { get; set; }

        public string PARAM_TYPE { get; set; }

        public string VALUE_TYPE { get; set; }
    }
}
