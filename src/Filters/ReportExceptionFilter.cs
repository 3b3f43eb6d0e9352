/*
 * MVC exception filter that logs the exception and replaces the response with a DashboardResult
 * error body. The HTTP status is forced to 200, so clients must read failure from the code in the
 * body.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using LANDANIX.Module.Dashboard.Exceptions;
using LANDANIX.Module.Dashboard.Model.Common;

namespace LANDANIX.Module.Dashboard.Filters;

public class ReportExceptionFilter : IExceptionFilter
{
    private readonly ILogger<ReportExceptionFilter> _logger;
    public ReportExceptionFilter(ILogger<ReportExceptionFilter> logger)
    {
        _logger = logger;
    }
    public void OnException(ExceptionContext context)
    {
        // Default error code, kept unless the exception is a DashboardHandleException.
        int code=60010;
        if (context.Exception is AggregateException aggregateException)
        {
            // Logs each inner exception; returning true marks every one handled, so Handle does
            // not rethrow and the outer message still becomes the response.
            aggregateException.Handle( ex => 
            {
                _logger.LogError(ex, "服务异常");
                return true; 
            });
        }
        else if (context.Exception is DashboardHandleException handleException)
        {
            code=handleException.Code;
            _logger.LogError(context.Exception, "服务异常");
        }
        else
        {
            _logger.LogError(context.Exception, "服务异常");
            
        }
        context.Result = new ObjectResult(DashboardResult<string>.GetError(code,context.Exception.Message));
        context.ExceptionHandled = true;
        // Status 200 even on error; the body's Success flag is false unless a
        // DashboardHandleException carried code 200.
        context.HttpContext.Response.StatusCode = 200;
    }
}
