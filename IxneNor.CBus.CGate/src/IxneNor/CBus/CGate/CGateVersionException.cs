namespace IxneNor.CBus.CGate;

/// <summary>
/// The exception that is thrown when the C-Gate version is too low for an operation.
/// </summary>
public class CGateVersionException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CGateVersionException"/> class.
    /// </summary>
    public CGateVersionException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CGateVersionException"/> class with a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public CGateVersionException(string message) : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CGateVersionException"/> class with a specified error message and a
    /// reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception. If the <paramref name="inner" />
    /// parameter is not a null reference (<see langword="Nothing" /> in Visual Basic), the current exception
    /// is raised in a <see langword="catch" /> block that handles the inner exception.</param>
    public CGateVersionException(string message, Exception inner) : base(message, inner)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CGateVersionException"/> class with a specified and minimum version.
    /// </summary>
    /// <param name="actual">The actual version being used.</param>
    /// <param name="minimum">The minimum version required.</param>
    public CGateVersionException(Version actual, Version minimum) : base(GetMessage(actual, minimum))
    {
    }

    /// <summary>
    /// Argument order for the resource string: 0-3 are the actual version and 4-7 the minimum, each
    /// as Major, Minor, Revision, Build. Revision comes before Build, so Version(2,11,4,0) is
    /// passed as 2, 11, 0, 4. A Version built with only two parts passes -1 for both Build and
    /// Revision.
    /// </summary>
    private static string GetMessage(Version actual, Version minimum)
    {
        return string.Format(Language.CGate.Error_RequiredVersion,
            actual.Major,
            actual.Minor,
            actual.Revision,
            actual.Build,
            minimum.Major,
            minimum.Minor,
            minimum.Revision,
            minimum.Build
            );
    }
}
