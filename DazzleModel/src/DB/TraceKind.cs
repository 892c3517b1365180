namespace Dazzle.DB
{
    /// <summary>
    /// How much detail a trace line carries.
    /// </summary>
    public enum TraceKind
    {
        Info,
        Verbose,
        Debug,
        Trace,
        Error,
        Dump,
    }
}
