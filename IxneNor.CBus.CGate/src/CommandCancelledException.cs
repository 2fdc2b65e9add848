namespace IxneNor.CBus.CGate.CommandApi;

/// <summary>
/// The exception that is thrown when the process or one of its threads believes a command
/// was cancelled by C-Gate.
/// </summary>
/// <remarks>
/// This exception is reserved for internal use.
/// </remarks>
public class CommandCancelledException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CommandCancelledException"/> class.
    /// </summary>
    public CommandCancelledException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CommandCancelledException"/> class with a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public CommandCancelledException(string message) : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CommandCancelledException"/> class with a specified error message and a
    /// reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception. If the <paramref name="inner" />
    /// parameter is not a null reference (<see langword="Nothing" /> in Visual Basic), the current exception
    /// is raised in a <see langword="catch" /> block that handles the inner exception.</param>
    public CommandCancelledException(string message, Exception inner) : base(message, inner)
    {
    }
}
