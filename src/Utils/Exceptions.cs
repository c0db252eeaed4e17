/*
 * Parameter exceptions sharing an abstract base that adds a string Code, null when omitted, beside
 * the message. The five subclasses differ only by type, so callers distinguish them with catch
 * clauses.
 */
namespace telmeRex.Utils;

public abstract class ParameterException : Exception
{
    public string Code { get; }

    protected ParameterException(string message, string code) : base(message)
    {
        Code = code;
    }
}

public class ValidationParameterException(string message, string code = null) : ParameterException(message, code);

public class ResultNullParameterException(string message, string code = null) : ParameterException(message, code);

public class AccessDeniedException(string message, string code = null) : ParameterException(message, code);

public class UserNullParameterException(string message, string code = null) : ParameterException(message, code);

public class StaffNullParameterException(string message, string code = null) : ParameterException(message, code);
