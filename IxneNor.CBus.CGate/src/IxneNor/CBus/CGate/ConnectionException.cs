using System;

namespace IxneNor.CBus.CGate;

/// <summary>
/// The exception that is thrown when a connection error occurrs.
/// </summary>
public class ConnectionException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectionException"/> class.
    /// </summary>
    public ConnectionException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectionException"/> class with a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public ConnectionException(string message) : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectionException"/> class with a specified error message and a
    /// reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception. If the <paramref name="inner" />
    /// parameter is not a null reference (<see langword="Nothing" /> in Visual Basic), the current exception
    /// is raised in a <see langword="catch" /> block that handles the inner exception.</param>
    public ConnectionException(string message, Exception inner) : base(message, inner)
    {
    }
}
