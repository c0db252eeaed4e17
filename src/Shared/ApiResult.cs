/*
 * API response shapes: a wrapper with an extended code, message and typed details, and a result
 * whose StatusCode() and ExtendedCode() return Status and Code.
 */
using System.Net;

namespace telmeRex.API.Shared.Models;

public class ApiResultWrapper<T>
{
    public string ExtendedCode { get; set; }
    public string Message { get; set; }
    public T Details { get; set; }
}

public class ApiResult
{
    public HttpStatusCode Status { get; set; }
    public string Code { get; set; }
    public string Message { get; set; }

    public HttpStatusCode StatusCode() => Status;

    public string ExtendedCode() => Code;
}
