namespace Scorch.Engine;

/// <summary>The phase a pass runs in.</summary>
public enum PassPhase
{
    /// <summary>Builds the intermediate representation from the source tree.</summary>
    Parse = 0,

    /// <summary>Writes generated files from the intermediate representation.</summary>
    Emit = 1,
}
