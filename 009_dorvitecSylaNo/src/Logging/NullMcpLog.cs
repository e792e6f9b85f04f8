/*
 * Discards every message and exception given to it, so code handed no log, such as
 * McpServiceRegistrar, can still log.
 */
namespace dorvitec.SylaNo.Logging;

using System;

public sealed class NullMcpLog : IMcpLog {
    /// <summary>
    /// The private constructor makes this shared instance the only one.
    /// </summary>
    public static readonly NullMcpLog Instance = new();

    private NullMcpLog() { }

    public void Info( string message )                    { }
    public void Warn( string message, Exception? ex = null ) { }
    public void Error( string message, Exception? ex = null )  { }
    public void Audit( string message )                   { }
}
