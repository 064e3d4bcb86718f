namespace nHubLib.Diagnostics;

/// <summary>
/// A self-test step failed; the message says which step and why.
/// </summary>
public class TestFailureException : Exception
{
    public TestFailureException(string message)
        : base(message)
    { }

    public TestFailureException(string format, params object[] args)
        : base(string.Format(format, args))
    { }
}
