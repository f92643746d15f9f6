/*
 * Response wrappers that put the payload in a member named d, in three shapes: a D<T> with a
 * results list and a __next string, a plain List<T>, or a single T. Each wrapper also carries a
 * flat ErrorMessage and a nested error. In that error, message.value holds the top-level text,
 * while innererror carries its own message and an internalexception with one more message.
 */
using System.Collections.Generic;

namespace CyveTix.DataSources.DataModels;

public class BaseErrorWrapper
{
    public string ErrorMessage { get; set; }

    public Error error { get; set; }
}

/// <summary>
/// Adds no members, so through this base a caller can only reach ErrorMessage and error, never d.
/// </summary>
public abstract class BaseResultWrapper<T> : BaseErrorWrapper where T : class
{

}

public class ResultWrapper<T> : BaseResultWrapper<T> where T : class
{
    public D<T> d { get; set; }
}

public class SimpleListResultWrapper<T> : BaseResultWrapper<T> where T : class
{
    public List<T> d { get; set; }
}

public class SingleResultWrapper<T> : BaseResultWrapper<T> where T : class
{
    public T d { get; set; }
}

public class D<T> where T : class
{
    public List<T> results { get; set; }

    public string __next { get; set; }
}

public class Error
{
    public InnerError innererror { get; set; }

    public Message message { get; set; }
}

public class Message
{
    public string value { get; set; }
}

public class InnerError
{
    public string message { get; set; }

    public InternalException internalexception { get; set; }
}

public class InternalException
{
    public string message { get; set; }
}
