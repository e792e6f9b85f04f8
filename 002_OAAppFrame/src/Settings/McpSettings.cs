/*
 * Holds settings for the MCP server and service, with defaults. The enable switches and the
 * allowed data classes are excluded from XML, so a loaded file never sets them and they keep their
 * defaults unless code assigns them. The three directory strings may contain environment variable
 * placeholders, which SystemSettings resolves.
 */
using System;
using System.Xml.Serialization;

namespace OAAppFrame.Settings
{
    [Serializable]
    [XmlRoot("McpSettings")]
    public class McpSettings
    {
        /// <summary>
        /// Fixed file name, kept as a constant so it is not serialized with the instance.
        /// </summary>
        public const string FileName = "McpConfig.xml";

        [XmlIgnore]
        public bool EnableMcpServer = false;

        [XmlIgnore]
        public bool EnableMcpServiceRegistration = false;

        public bool EnableMcpFirstCallBriefing = true;

        [XmlIgnore]
        public string McpAllowedDataClasses = string.Empty;

        /// <summary>
        /// Kept unexpanded, with %LocalAppData%; SystemSettings.ResolvedMcpInstanceDir expands it
        /// on each read.
        /// </summary>
        public string McpInstanceDir = @"%LocalAppData%\vendor\openAnalyzerX\mcp";

        public string McpServiceServerName = "oax";

        public string McpServicePipe = "vendor-mcp-service";

        public int McpMaxSessions = 4;

        public int McpKeepAlivePingSeconds = 60;

        public int McpMaxMissedPings = 3;

        /// <summary>
        /// A relative path, so once resolved it depends on the process's current directory.
        /// </summary>
        public string ConceptDocsDir = @".\repository\conceptdocs";

        public string AppDocsDir = @".\repository\appdocs";

        public McpSettings()
        {
        }
    }
}
