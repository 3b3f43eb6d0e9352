/*
 * Converts raw database cell values for output, turning SQL Server date columns into formatted
 * strings.
 */
using LANDANIX.Module.Dashboard.Model.Enums;

namespace LANDANIX.Module.Dashboard.Provider;

public class DefaultQueryDataConvert : IQueryDataConvert
{
    private const string DATE_FORMAT = "yyyy-MM-dd";
    private const string DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// Null or DBNull gives null; for SqlServer, store type "date" gives "yyyy-MM-dd" text and
    /// "datetime" or "datetime2" gives "yyyy-MM-dd HH:mm:ss" text. Other types, and every MySql
    /// value, return unchanged.
    /// </summary>
    public object Convert(DBServerType serverType, string storeType, object value)
    {
        //如果值为空则直接返回
        if (value == DBNull.Value || value == default)
        {
            return default;
        }

        //如果为sqlserver
        if (serverType == DBServerType.SqlServer)
        {
            switch (storeType)
            {
                case "date":
                {
                    var date = (DateTime)value;
                    return date.ToString(DATE_FORMAT);
                }
                case "datetime":
                case "datetime2":
                {
                    return ((DateTime)value).ToString(DATETIME_FORMAT);
                }
            }
        }


        return value;
    }
}
