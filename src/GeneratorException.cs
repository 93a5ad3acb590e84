namespace Scorch;

/// <summary>
/// A fault the user should read: CommandLineDriver.Run prints its message as <c>error: ...</c>
/// and exits with code 1, so anything thrown as this type never surfaces as a stack trace.
/// </summary>
public sealed class GeneratorException : Exception
{
    public GeneratorException(string message)
        : base(message)
    {
    }
}
