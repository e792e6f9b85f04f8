namespace dorvitec.SylaNo.Hosting;

/// <summary>How many sessions are open, how many of them came through the service, and the limit.</summary>
public sealed record McpSessionSummary(int OpenSessions, int ServiceSessions, int MaxSessions);
