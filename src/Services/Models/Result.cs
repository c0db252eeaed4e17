/*
 * Pairs a result code with a value. SetResult takes an int or a ResultCode cast to int, and only
 * SetResult can set either property.
 */
using telmeRex.API.Shared.Enums;

namespace telmeRex.Services.Models;

public class Result<T>
{
    public int Code { get; private set; }
    public T Value { get; private set; }

    public static Result<T> SetResult(int code, T value)
    {
        return new Result<T> { Code = code, Value = value };
    }

    public static Result<T> SetResult(ResultCode code, T value)
    {
        return SetResult((int)code, value);
    }
}
