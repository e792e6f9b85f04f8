namespace dorvitec.SylaNo.Logging;

using System;

/// <summary>
/// The log the MCP host writes to. Audit lines record every tool call; the owner decides where
/// they go.
/// </summary>
public interface IMcpLog {
    void Info( string message );

    void Warn( string message, Exception? ex = null );

    void Error( string message, Exception? ex = null );

    void Audit( string message );
}
