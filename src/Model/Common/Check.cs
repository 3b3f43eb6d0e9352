/*
 * Throws DashboardHandleException with code 50040 when SQL text matches StringHelper's keyword
 * pattern; the exception filter then returns that code to the client.
 */
using LANDANIX.Module.Dashboard.Exceptions;
using LANDANIX.Module.Dashboard.Helper;

namespace LANDANIX.Module.Dashboard.Model.Common;

public static class Check
{
    public  static void CheckSafeSql(string sql)
    {
        if (!sql.IsSafeSql())
        {
            throw new DashboardHandleException(50040, "sql包含DELETE,INSERT,UPDATE,DROP等关键字，非安全sql");
        }
    }
}
