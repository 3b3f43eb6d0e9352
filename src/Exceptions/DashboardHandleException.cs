/*
 * Exception that carries a numeric code with its message; ReportExceptionFilter copies that code
 * into the error response it returns.
 */
using System;

namespace LANDANIX.Module.Dashboard.Exceptions
{
    public class DashboardHandleException:Exception
    {
        public int Code { get; private set; }
        public DashboardHandleException(int code,string message) : base(message)
        {
            Code = code;
        }
    }
}
