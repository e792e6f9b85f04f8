/*
 * Stores a fixed set of German user-facing message texts as public string fields on one nested
 * class, grouped by feature: export results, clipboard notices, source-bundle export, MCP prompts
 * and status lines, OCR progress, proxy and update errors, and table layout inheritance. No method
 * runs here. Entries that contain {n} placeholders are composite format strings whose arguments
 * are filled by index. In most field names the digit after the leading T equals the number of
 * distinct placeholders, so T3_ExportResultBatchModeSummary expects three arguments. The fields
 * are public and not readonly, so any code holding an instance can replace a text at runtime.
 */
namespace OAAppFrame.Handlers
{
    public partial class LanguageHandler
    {
        public partial class C_AllText
        {
            public partial class C_AllMessages
            {
                /// <summary>
                /// Each instance gets its own field slots, initialised to these German literals, so
                /// assigning a new text on one instance leaves the others unchanged. Most values
                /// begin with '@', which is part of the stored text; new entries should follow the
                /// style of their neighbours.
                /// </summary>
                public class C_Informations
                {
                    // Export
                    public string T1_SaveExportResultFileSuccessInfo = "@Export Ergebnis Datei erfolgreich gespeichert:\r\n\r\n{0}\r\n\r\nVerzeichnis im Datei-Explorer öffnen?";
                    public string T1_SaveExportResultReportFileSuccess = "@Export Ergebnis Katalog erfolgreich gespeichert:\r\n\r\n{0}";
                    /// <summary>
                    /// Arguments map by index: {0} succeeded, {1} failed, {2} cancelled. For
                    /// example, 7, 2 and 1 produce a summary of seven successes, two failures and
                    /// one cancellation. The two headers that follow have no placeholders and end
                    /// in a colon.
                    /// </summary>
                    public string T3_ExportResultBatchModeSummary = "@Batch-Export abgeschlossen: {0} erfolgreich, {1} fehlgeschlagen, {2} abgebrochen.";
                    public string T_ExportResultBatchModeCancelledHeader = "@Abgebrochen:";
                    public string T_ExportResultBatchModeErrorHeader = "@Fehlgeschlagen:";
                    /// <summary>
                    /// The text names XML as the clipboard format, so it stays accurate only while
                    /// the copied list is XML.
                    /// </summary>
                    public string T_ValueListExportSuccess = "@Die Liste wurde in die Zwischenablage kopiert (XML).";
                    /// <summary>
                    /// {0} is the keyword count. The text says the keywords were joined by commas,
                    /// so the copying step must use that separator for the message to stay true.
                    /// </summary>
                    public string T1_KeywordsCopiedClipboard = "@{0} Schlagworte wurden in die Zwischenablage kopiert (durch Komma getrennt).";
                    public string T_KeywordsClipboardEmpty = "@Die Zwischenablage enthält keine Schlagworte.";
                    public string T_SignatureCopiedClipboard = "@Die Signatur wurde in die Zwischenablage kopiert.";
                    public string T_AppSignaturesExportNoSignatures = "@Das Projekt enthält keine App-Knoten mit Signatur.";
                    public string T_AppSignaturesExportCanceled = "@Der Export wurde abgebrochen, es wurde keine Datei geschrieben.";
                    public string T_CustomAppsNoneFound = "@Alle Apps im Projekt sind gültig signiert oder liegen im App-Store in derselben oder einer neueren Version vor.";
                    /// <summary>
                    /// {0} is the number of exported OATX files and {1} is the target directory,
                    /// shown after a blank line.
                    /// </summary>
                    public string T2_CustomAppsExported = "@{0} OATX-Dateien wurden exportiert nach:\r\n\r\n{1}";
                    /// <summary>
                    /// Five placeholders: {0} app nodes read, {1} of them without a signature, {3}
                    /// distinct signatures exported and {4} the output path. {2} follows the first
                    /// period with no space, so any text placed there has to bring its own leading
                    /// spacing or line break.
                    /// </summary>
                    public string T5_AppSignaturesExportSuccess = "@{0} App-Knoten gelesen, davon {1} ohne Signatur.{2}\r\n{3} unterschiedliche Signaturen wurden exportiert:\r\n\r\n{4}\r\n\r\nVerzeichnis im Datei-Explorer öffnen?";
                    /// <summary>
                    /// {0} is the number of app nodes skipped because of an error; the text points
                    /// to the log file for details.
                    /// </summary>
                    public string T1_AppSignaturesExportFailedCount = "@{0} App-Knoten wurden wegen eines Fehlers übersprungen, Details im Logfile.";
                    public string T1_AppSignaturesExportCustomCount = "@Davon {0} kundenspezifische App(s) mit Prüfdaten für den Support.";
                    /// <summary>
                    /// {0} is the customer name in German quotation marks, {1} is the signature
                    /// count on its own line, and {2} follows a blank line.
                    /// </summary>
                    public string T3_CustomerLegacyListCreated = "@Die Kunden-Legacy-Liste für „{0}“ wurde erstellt.\r\nAnzahl Signaturen: {1}\r\n\r\n{2}";
                    /// <summary>
                    /// No placeholders. It lists the three inputs needed to build the customer
                    /// legacy list: master key, customer and target file.
                    /// </summary>
                    public string T_CustomerLegacyListInputMissing = "@Bitte Master-Schlüssel, Kunde und Zieldatei angeben.";
                    public string T_AppLocalizationNoParamsFound = "@Keine Kandidaten (Parameter) für Lokalisierung gefunden.";

                    /// <summary>
                    /// Import and export confirmations share one shape: {0} is the component name
                    /// in single quotes.
                    /// </summary>
                    public string T1_AppLocalizationDataImportSuccess = "@Die Lokalisierungsdaten für den Baustein '{0}' wurden erfolgreich importiert.";

                    public string T1_AppLocalizationDataExportSuccess = "@Die Lokalisierungsdaten für den Baustein '{0}' wurden erfolgreich exportiert.";

                    // TreeAnalyzer
                    public string T3_TreeAnalysisResult = "@Anzahl Apps... {0}\r\nAnzahl Gruppen-Knoten... {1}\r\nMax. Tiefe... {2}";
                    public string T_PaletteNameExists = "@Farbpaletten-Name ist bereits vergeben.";
                    public string T_NoProjectParametersAvailable = "@Keine Projekt-Parameter vorhanden.";

                    // Layout
                    public string T1_NumTableRowsLoaded = "@{0:N0} Tabellenzeilen geladen...";
                    /// <summary>
                    /// {0} is the rejected format text. The message states that the column keeps
                    /// its previous display.
                    /// </summary>
                    public string T1_ColumnFormatNotApplicable = "@Das Format „{0}“ ist ungültig und wirkt nicht. Die Spalte behält ihre bisherige Anzeige.";

                    // AppSourceCompile
                    public string T3_CopyAppScriptToClipboadSuccess = "@Quellcode von Script '{0}' wurde in die Zwischenablage kopiert.\r\n(Anzahl Zeichen: {1}, Anzahl Zeilen: {2})";

                    public string T1_CopyAppScriptObjectToClipboadSuccess = "@Script '{0}' wurde als Objekt in die Zwischenablage kopiert.";

                    /// <summary>
                    /// {0} is the number of saved script files and {1} is the target folder.
                    /// </summary>
                    public string T2_SaveAllScriptFilesSuccess = "@{0} Script-Datei(en) wurden gespeichert unter:\r\n\r\n{1}";

                    /// <summary>
                    /// No placeholder. It names a fixed file, _parameter_signature.json, so it must
                    /// follow any rename of that written file.
                    /// </summary>
                    public string T_ParameterSignatureFileNote = "@(inkl. Parameter-Signaturdatei _parameter_signature.json)";

                    /// <summary>
                    /// {0} is the number of source bundles, {1} the total number of script files
                    /// and {2} the destination directory.
                    /// </summary>
                    public string T3_ExportAppSourceBundleSuccess = "@{0} Quellpaket(e) mit {1} Skript-Datei(en) wurden exportiert nach:\r\n\r\n{2}";
                    /// <summary>
                    /// The skip and failure headers from here to the list-not-found entry each take
                    /// one value in parentheses and end in a colon, ready for a list to follow.
                    /// They separate the causes: no script, no GlobalID, duplicate GlobalID,
                    /// failure, unchanged and not found.
                    /// </summary>
                    public string T1_ExportAppSourceBundleSkippedNoScripts = "@Übersprungen, da kein Skript vorhanden ({0}):";
                    public string T1_ExportAppSourceBundleSkippedNoGlobalId = "@Übersprungen, da keine GlobalID vorhanden ({0}):";
                    public string T1_ExportAppSourceBundleDuplicateGlobalId = "@Übersprungen, da GlobalID doppelt ({0}):";
                    public string T1_ExportAppSourceBundleFailed = "@Export fehlgeschlagen ({0}):";
                    /// <summary>
                    /// The text promises that bundles already written in full stay on disk after a
                    /// cancel, so cancellation must not remove them.
                    /// </summary>
                    public string T_ExportAppSourceBundleCanceled = "@Der Export wurde abgebrochen.\r\nBereits vollständig geschriebene Quellpakete bleiben erhalten.";
                    /// <summary>
                    /// Two distinct empty outcomes: this one means nothing was exported at all, the
                    /// next means nothing was rewritten because every bundle in the target was
                    /// already current. Both take the target directory as {0}.
                    /// </summary>
                    public string T1_ExportAppSourceBundleNothingExported = "@Es wurde kein Quellpaket exportiert.\r\n\r\nZielverzeichnis: {0}";
                    public string T1_ExportAppSourceBundleNothingChanged = "@Es wurde kein Quellpaket neu geschrieben, da alle Quellpakete im Zielverzeichnis bereits aktuell sind.\r\n\r\nZielverzeichnis: {0}";
                    public string T1_ExportAppSourceBundleUnchanged = "@Übersprungen, da unverändert ({0}):";
                    public string T1_ExportAppSourceBundleListNotFound = "@Nicht im App Store gefunden ({0}):";
                    /// <summary>
                    /// The text documents the accepted list format: one app GlobalID per line, with
                    /// blank lines and lines starting with '#' or '//' ignored. {0} is the list
                    /// file. The code that parses the list has to keep the same rules.
                    /// </summary>
                    public string T1_ExportAppSourceBundleListEmpty = "@Die Liste enthält keine GlobalID.\r\n\r\nErwartet wird eine Textdatei mit einer App-GlobalID pro Zeile. Leerzeilen und Zeilen, die mit '#' oder '//' beginnen, werden ignoriert.\r\n\r\nDatei: {0}";
                    /// <summary>
                    /// {0} is the number of GlobalIDs read from the list; this text is used when
                    /// none of them match.
                    /// </summary>
                    public string T1_ExportAppSourceBundleListNoMatch = "@Keine der {0} GlobalID(s) aus der Liste wurde im App Store gefunden.";

                    // Reload MCP documentation in the running instance
                    public string T3_ReloadMcpDocsSuccess = "@Die MCP-Dokumentation wurde neu eingelesen.\r\n\r\nApp-Dokumentationen: {0}\r\nKonzept-Themen: {1}\r\n\r\nVerzeichnis: {2}";
                    /// <summary>
                    /// Used when zero app documentation files were read. It covers both a missing
                    /// and an empty directory and notes that a release build fills the directory
                    /// only when the application is built. {0} is the directory.
                    /// </summary>
                    public string T1_ReloadMcpDocsNoAppDocs = "@Es wurde keine App-Dokumentation eingelesen.\r\n\r\nEntweder ist das Verzeichnis nicht vorhanden, oder es enthält keine Dokumentationsdatei. Beim Ausliefern über ein Release wird das Verzeichnis erst beim Erstellen der Anwendung gefüllt.\r\n\r\nVerzeichnis: {0}";
                    public string T1_SelectedCellsToRessourceSuccess = "@Ressourcen-Datei wurde erstellt:\r\n{0}";
                    public string T1_CopyToClipboardLines = "@Es wurde(n) {0} Zeile(n) in die Zwischenablage kopiert.";
                    /// <summary>
                    /// Escaped \" sequences put literal double quotes around the mode name and the
                    /// key name. No placeholders.
                    /// </summary>
                    public string T_MaintenanceModeNotRequiredCancel = "@Der aktuelle Anwendungsmodus ist \"Entwickler\" und es liegt ein \"Vendor Key\" vor.\r\nDer Wechsel in den Wartungsmodus ist nicht notwendig und wird abgebrochen.";

                    public string T_StatusInfoSetUpdateOverlay = "@Aktualisiere App-Informationen...";
                    public string T_StatusInfoSetRefreshVideoTutorials = "@Aktualisiere Video Tutorial URLs...";

                    // Status bar: an assistant called an MCP tool
                    public string T2_StatusInfoMcpToolOk = "@MCP: {0} ({1})";
                    public string T2_StatusInfoMcpToolDenied = "@MCP [DENIED]: {0} ({1})";
                    public string T2_StatusInfoMcpToolFailed = "@MCP [FAILED]: {0} ({1})";
                    // Status bar: connecting openAnalyzerX to an AI client
                    public string T_StatusInfoMcpSelectActivated = "@Diese Instanz ist jetzt das Ziel der KI-Verbindung.";
                    public string T_StatusInfoMcpSelectTooLate = "@Eine andere Instanz war schneller.";
                    public string T_StatusInfoMcpSelectFailed = "@Die Instanz konnte nicht aktiviert werden.";
                    public string T_StatusInfoMcpSelectExpired = "@Die Anfrage des KI-Clients gilt nicht mehr.";
                    public string T_StatusInfoMcpListenerStopped = "@Die KI-Schnittstelle ist ausgefallen. Ein Neustart stellt sie wieder her.";

                    public string T_McpPinPrompt = "@openAnalyzerX fragt nach der PIN, bevor es Angaben zu Ihrem geöffneten Projekt herausgibt.";
                    /// <summary>
                    /// Although the name has no digit, this takes two arguments: {0} is the app
                    /// name and {1} the node it is inserted under. The text stresses that the app
                    /// is only created, not executed.
                    /// </summary>
                    public string T_McpInsertNodePrompt = "@App „{0}“ unter „{1}“ einfügen. Wird nur angelegt, nicht ausgeführt.";
                    /// <summary>
                    /// Same digit-less naming: {0} is the step count and {1} the target. The branch
                    /// is inserted unwired and not executed.
                    /// </summary>
                    public string T_McpInsertBranchPrompt = "@Zweig einfügen (Anzahl Schritte: {0}). Unverdrahtet, nicht ausgeführt. Ziel: „{1}“.";
                    /// <summary>
                    /// Text order differs from index order: {1} (parameter count) comes first, then
                    /// {0} (node name), {2} (nodes whose results are discarded) and {3} (trailing
                    /// note). The NoResults form drops only {2} and keeps the other indices, so one
                    /// argument array fits both. For example, ("F1", 3, 5, "") gives three
                    /// parameters at F1 with five nodes discarded, or the shorter sentence without
                    /// discards.
                    /// </summary>
                    public string T_McpSetParametersPrompt = "@{1} Parameter setzen an „{0}“. Ergebnisse von {2} Knoten werden verworfen. {3}";
                    public string T_McpSetParametersPromptNoResults = "@{1} Parameter setzen an „{0}“. {3}";
                    /// <summary>
                    /// {0} is the filter name, {1} conditions, {2} rows, {3} nodes to recompute and
                    /// {4} the trailing note. The NoResults form drops only {3}.
                    /// </summary>
                    public string T_McpSetFilterPrompt = "@Filter „{0}“: {1} Bedingung(en), {2} Reihe(n), {3} Knoten neu rechnen. {4}";
                    public string T_McpSetFilterPromptNoResults = "@Filter „{0}“: {1} Bedingung(en), {2} Reihe(n). {4}";
                    /// <summary>
                    /// {0} is the number of rows that fall away.
                    /// </summary>
                    public string T1_McpSetFilterRowsDropped = "@Anzahl wegfallender Reihen: {0}.";
                    /// <summary>
                    /// The replace forms leave index {2} unused. {0}, {1}, {3} and {4} keep the
                    /// positions they have in the filter prompt above, so the same argument layout
                    /// serves both. The NoResults form also drops {3}.
                    /// </summary>
                    public string T_McpSetFilterReplacePrompt = "@Filter „{0}“: neue Quelltabelle, Anzahl Bedingungen: {1}, {3} Knoten neu rechnen. {4}";
                    public string T_McpSetFilterReplacePromptNoResults = "@Filter „{0}“: neue Quelltabelle, Anzahl Bedingungen: {1}. {4}";
                    /// <summary>
                    /// {0} is the mapping name, {1}/{2} is a slash pair for changed rows, {3} is
                    /// removed rows, {4} is nodes to recompute and {5} the note. The NoResults form
                    /// drops {4} only.
                    /// </summary>
                    public string T_McpSetImportMappingPrompt = "@Import-Zuordnung „{0}“: {1}/{2} Zeilen geändert, {3} entfernt, {4} Knoten neu rechnen. {5}";
                    public string T_McpSetImportMappingPromptNoResults = "@Import-Zuordnung „{0}“: {1}/{2} Zeilen geändert, {3} entfernt. {5}";
                    public string T_McpSetImportMappingSchema = "@Ergebnisspalten ändern sich.";
                    /// <summary>
                    /// Short labels for the three column-mapping modes: selection, sort and
                    /// aggregation. No placeholders.
                    /// </summary>
                    public string T_McpColumnMappingModeSelection = "@Spaltenauswahl";
                    public string T_McpColumnMappingModeSort = "@Sortierung";
                    public string T_McpColumnMappingModeAggregation = "@Aggregation";
                    /// <summary>
                    /// {0} is the mode, {1} the name, {2} the count added, {3} the count removed,
                    /// {4} nodes to recompute and {5} the note. The NoResults form drops {4} but
                    /// keeps {5} at the same index.
                    /// </summary>
                    public string T_McpSetColumnMappingModePrompt = "@{0} „{1}“: {2} hinzu, {3} weg, {4} Knoten neu rechnen. {5}";
                    public string T_McpSetColumnMappingModePromptNoResults = "@{0} „{1}“: {2} hinzu, {3} weg. {5}";
                    /// <summary>
                    /// Short sentences ending in a period. Each takes at most one {0}: the count of
                    /// changed values, nothing for the reorder notice, and the step name.
                    /// </summary>
                    public string T1_McpSetColumnMappingValuesChanged = "@{0} Wert(e) geändert.";
                    public string T1_McpSetColumnMappingReordered = "@Reihenfolge geändert.";
                    public string T1_McpSetColumnMappingStep = "@Schritt: „{0}“.";
                    /// <summary>
                    /// The replace form leaves {3} unused, so {4} and {5} keep their positions from
                    /// the mode prompt above.
                    /// </summary>
                    public string T_McpSetColumnMappingReplacePrompt = "@{0} „{1}“: neue Quelltabelle, Anzahl Spalten: {2}, {4} Knoten neu rechnen. {5}";
                    public string T_McpSetColumnMappingReplacePromptNoResults = "@{0} „{1}“: neue Quelltabelle, Anzahl Spalten: {2}. {5}";
                    /// <summary>
                    /// {0} is the source, {1} the result, {2} the column count and {3} the note.
                    /// The Compute form puts the count to compute at {3} and the row count at {4},
                    /// moving the note to {5}, so the two do not share an argument layout.
                    /// </summary>
                    public string T_McpReadStatisticsPrompt = "@Statistikwerte lesen aus „{0}“, Ergebnis „{1}“. Anzahl Spalten: {2}. {3}";
                    public string T_McpReadStatisticsPromptCompute = "@Statistikwerte lesen aus „{0}“, Ergebnis „{1}“. Anzahl Spalten: {2}, davon zu berechnen: {3} ({4} Zeilen). {5}";
                    /// <summary>
                    /// {0} is the source node, {1} the script count and {2} the total characters.
                    /// </summary>
                    public string T_McpReadAppSourcePrompt = "@App-Quellcode lesen aus „{0}“: Übersicht und {1} Skripte ({2} Zeichen).";
                    /// <summary>
                    /// {0} is the custom app name; {1} counts nodes with the same content that are
                    /// marked along with it.
                    /// </summary>
                    public string T_McpMarkCustomAppPrompt = "@Custom-App „{0}“ als geprüft markieren ({1} Knoten mit gleichem Inhalt).";
                    public string T1_McpReadStatisticsColumns = "@Spalten: {0}.";
                    public string T_McpRenameNodePrompt = "@In „{0}“ umbenennen? Die Ergebnisse bleiben erhalten.";
                    /// <summary>
                    /// {0} is placed directly after the verb with no space, which matches the
                    /// leading-space fragments T_McpSubnodesIncluded and T_McpSubnodesExcluded
                    /// below. {1} is a position word and {2} the target name. For example, " (ohne
                    /// Unterknoten)", "vor", "Import" reads as moving, without subnodes, before
                    /// „Import“.
                    /// </summary>
                    public string T_McpMoveNodePrompt = "@Verschieben{0}, {1} „{2}“. Ergebnisse gehen verloren.";
                    public string T_McpMoveNodePromptNoResults = "@Verschieben{0}, {1} „{2}“.";

                    /// <summary>
                    /// Uses the same three slots as the move prompt, but states that the source
                    /// stays unchanged.
                    /// </summary>
                    public string T_McpCopyNodePrompt = "@Kopie einfügen{0}, {1} „{2}“. Vorlage unverändert.";
                    public string T_McpSubnodesIncluded = "@ (inkl. Unterknoten)";
                    public string T_McpSubnodesExcluded = "@ (ohne Unterknoten)";
                    /// <summary>
                    /// Position words for inside, before and after. No placeholders.
                    /// </summary>
                    public string T_McpMovePositionInside = "@unter";
                    public string T_McpMovePositionBefore = "@vor";
                    public string T_McpMovePositionAfter = "@nach";
                    /// <summary>
                    /// {0} is the node name. This form expands only the path to the node, while the
                    /// subtree form below expands everything beneath it.
                    /// </summary>
                    public string T_McpShowNodePrompt = "@Zu „{0}“ scrollen, den Pfad dorthin aufklappen und den Knoten auswählen?";
                    public string T_McpShowNodeSubtreePrompt = "@Zu „{0}“ scrollen, alles darunter aufklappen und den Knoten auswählen?";
                    /// <summary>
                    /// {0} is the node, {1} the count of sub-elements that lose their result, and
                    /// {2} a suffix appended right after the period. The NoResults form skips {1}
                    /// but keeps {2}.
                    /// </summary>
                    public string T_McpExecuteNodePrompt = "@„{0}“ ausführen. Anzahl Unterelemente, die ihr Ergebnis verlieren: {1}.{2}";
                    public string T_McpExecuteNodePromptNoResults = "@„{0}“ ausführen.{2}";
                    /// <summary>
                    /// Three branch forms with different layouts. This one recomputes even nodes
                    /// that already have results. Keep adds the skipped count at {2} and moves the
                    /// suffix to {3}. Plain has only the count at {1} and the suffix at {2}.
                    /// </summary>
                    public string T_McpExecuteBranchPrompt = "@Zweig ausführen ab „{0}“. Anzahl Knoten, die rechnen: {1}. Auch die Knoten mit vorhandenem Ergebnis rechnen neu.{2}";
                    public string T_McpExecuteBranchPromptKeep = "@Zweig ausführen ab „{0}“. Anzahl Knoten, die rechnen: {1}. Anzahl übersprungener Knoten mit Ergebnis: {2}.{3}";
                    public string T_McpExecuteBranchPromptPlain = "@Zweig ausführen ab „{0}“. Anzahl Knoten, die rechnen: {1}.{2}";
                    /// <summary>
                    /// Starts with a space so it can sit directly after a period in the suffix
                    /// slots above.
                    /// </summary>
                    public string T_McpExecuteWithDependencies = "@ Fehlende Vorgänger laufen ohne weitere Rückfrage mit.";
                    /// <summary>
                    /// {0} is the run-through mode, {1} text inserted mid-sentence and {2} the
                    /// number of further steps to release.
                    /// </summary>
                    public string T3_McpRunThroughPackageQuestion = "@Durchlaufmodus: {0}. {1} Weitere {2} Schritte wie im Chat benannt freigeben?";
                    public string T_McpRunThroughPackageUsedUp = "@Paket verbraucht";
                    public string T_McpRunThroughPackageDeclined = "@Paket abgelehnt - der nächste Schritt fragt erneut";
                    /// <summary>
                    /// {0} steps done out of {1}. For example, 3 and 5 report the package closed
                    /// after three of five steps.
                    /// </summary>
                    public string T2_McpRunThroughPackageClosed = "@Paket nach {0} von {1} Schritten abgeschlossen";
                    /// <summary>
                    /// Counter labels for the run-through summary categories, with no placeholders.
                    /// </summary>
                    public string T_McpRunThroughCountInserted = "@Eingefügt";
                    public string T_McpRunThroughCountMoved = "@Verschoben";
                    public string T_McpRunThroughCountRenamed = "@Umbenannt";
                    public string T_McpRunThroughCountParameters = "@Parameter";
                    public string T_McpRunThroughCountMappings = "@Zuordnungen";
                    public string T_McpRunThroughCountShown = "@Angezeigt";
                    public string T_McpRunThroughCountRuns = "@Läufe";
                    public string T_McpRunThroughCountOther = "@Sonstige";

                    // Transient status strings shown while a background task runs
                    public string T_OcrRenderBitmap = "@Rendere OCR Bitmap...";
                    public string T_OcrLoadTesseractEngine = "@Lade Tesseract Engine...";
                    public string T_OcrRenderTesseractBitmap = "@Rendere Tesseract OCR Bitmap...";
                    public string T_OcrLoadTesseractBitmap = "@Lade Tesseract OCR Bitmap...";
                    public string T_OcrStartTesseractEngine = "@Starte Tesseract Engine...";
                    public string T_OcrSetup = "@OCR Setup...";
                    public string T_OcrParseTesseractData = "@Parse Tesseract OCR Daten...";

                    /// <summary>
                    /// Used when closing the current project fails; the text states that the
                    /// automatic restart is therefore skipped.
                    /// </summary>
                    public string T_UserSettingsChangedRestartProjectCloseFailed = "@Das aktuelle Projekt konnte nicht geschlossen werden.\r\nDer openAnalyzerX wird nicht automatisch neu gestartet.";
                    public string T1_HeadlessModeResultRestoreHandlerDone = "@Fertig - {0})";
                    /// <summary>
                    /// {0} is the culture shown in single quotes and {1} is shown in square
                    /// brackets. The entry after it indents its one bracketed value by two spaces.
                    /// </summary>
                    public string T2_HeadlessModeSetProjectCulture = "@Sprachkultur für die Ausführung des Projekts: '{0}' [{1}]";
                    public string T1_HeadlessModeAppNodeProjectCulture = "@  [{0}]";
                    /// <summary>
                    /// {0} is the component name and {1} the new version number.
                    /// </summary>
                    public string T2_AppUpdateSuccess = "@Baustein '{0}' wurde aktualisiert auf Versionsnummer {1}";
                    /// <summary>
                    /// Each import summary line ends in \r\n, so appending them one after another
                    /// puts each on its own line.
                    /// </summary>
                    public string T_ImportAppPackageUserCancel = "@Der Import wurde durch den Benutzer abgebrochen.\r\n";
                    public string T_ImportAppPackageNoAppImported = "@Es wurden KEINE Bausteine importiert (App Store).\r\n";
                    public string T1_ImportAppPackageAppImportCount = "@Anzahl importierter Bausteine (App Store): {0}\r\n";
                    public string T1_ImportAppPackageAppSkipCount = "@Anzahl übersprungener Bausteine (ältere Version): {0}\r\n";
                    public string T1_ConvertAnalysisUpdateSuccess = "@Die Baustein-Ressource wurde erfolgreich aktualisiert:\r\n\r\n'{0}'";

                    public string T_SearchTableNoMoreMatchesFound = "@Keine Treffer gefunden.";

                    public string T_ResourcePoolDragDropBlockedFolder = "@Das Verschieben von Ordnern ist nicht erlaubt.";

                    public string T_ResourcePoolDragDropBlocked = "@Ein Element dieses Typs kann nicht verschoben werden.";

                    /// <summary>
                    /// {0} is the count in square brackets and {1} the list of imported files after
                    /// a blank line.
                    /// </summary>
                    public string T2_ImportResourceFileSuccess = "@Es wurde(n) [{0}] Ressourcendateie(n) importiert:\r\n\r\n{1}";
                    public string T_ImportResourceFileNone = "@Es wurden keine Ressourcendateien importiert.";
                    /// <summary>
                    /// Indices appear in reverse: {1} is shown first after a blank line, then {0},
                    /// while arguments still pass in index order.
                    /// </summary>
                    public string T2_ProjectIsLocked = "@Das Projekt ist aktuell gesperrt von:\r\n\r\n{1}\r\n\r\n{0}";

                    public string T1_NodeNoParametersToEdit = "@Der Knoten '{0}' besitzt keine Parameter, welche bearbeitet werden können.";

                    public string T1_RootNodeNoParametersToEdit = "@Der Haupt-Knoten '{0}' besitzt aktuell keine Projekt-Parameter, welche bearbeitet werden können.";

                    public string T_ExportBatchFileCommandClipboard = "@Die Kommandozeile wurde in die Zwischenablage kopiert (Text).";
                    /// <summary>
                    /// States tab-separated text. The copy routine must use tabs for this to stay
                    /// true.
                    /// </summary>
                    public string T_ExportBatchFileGridClipboard = "@Die Parameter-Informationen wurden in die Zwischenablage kopiert\r\n(Text-Tabelle, Trennzeichen: Tabulator).";

                    public string T1_ExportBatchFileSuccess = "@Die Start-Datei wurde erfolgreich geschrieben:\r\n\r\n{0}\r\n\r\nVerzeichnis öffnen?";

                    public string T1_ProjectConvertBackupSuccess = "@Es wurde eine Sicherungskopie für das konvertierte Projekt erstellt:\r\n\r\n{0}";

                    public string T1_FrozenResultsUnavailable = "@Für die folgenden Bausteine fehlen die Sicherungsdaten der eingefrorenen Ergebnisse. Das Einfrieren wurde deshalb aufgehoben - die Bausteine können neu ausgeführt werden.\r\n\r\n{0}";

                    public string T_ExportCriteriaReportNoCriteriaSetupsFound = "@Es wurden keine Filterkriterien gefunden.";

                    public string T_ProjectTestScriptsOK = "@Der Test aller im Projekt enthaltenen Baustein-Skripte lieferte keine Fehler.";
                    /// <summary>
                    /// {0} is the search term, {1} the regex flag and {2} the case-sensitivity
                    /// flag. The app store variant below uses the same layout.
                    /// </summary>
                    public string T3_ProjectSearchScriptsNoMatches = "@Die Suche in allen im Projekt enthaltenen Baustein-Skripten nach '{0}' (Regex={1}, CaseSensitiv={2}) lieferte keine Treffer.";
                    public string T3_AppStoreSearchScriptsNoMatches = "@Die Suche in allen im App-Store enthaltenen Baustein-Skripten nach '{0}' (Regex={1}, CaseSensitiv={2}) lieferte keine Treffer.";

                    /// <summary>
                    /// {0} is the file format in brackets and {1} the resource path. The text ends
                    /// by asking whether to insert the resource as a link instead.
                    /// </summary>
                    public string T2_OpenResourceFileNotEditable = "@Dateien vom Format [{0}] können nicht zum Editieren geöffnet werden.\r\n\r\nMöchten Sie die Ressource als Verknüpfung ins Projekt einfügen?\r\n\r\n'{1}'";

                    // ResourceTableEditor
                    public string T2_ResTableEditor_CopyClipboard = "@Daten wurden in die Zwischenablage kopiert:\r\n\r\n{0} Zeile(n), {1} Spalte(n)\r\n\r\nSie können die Daten nun an der gewünschten Stelle in der Tabelle einfügen.";
                    public string T2_ResTableEditor_CopyClipboardText = "@Daten wurden in die Zwischenablage kopiert:\r\n\r\n{0} Zeichen, {1} Zeilen\r\n\r\nSie können die Daten nun an der gewünschten Stelle in der Tabelle einfügen.";
                    public string T2_ResTableEditor_CopyClipboardAppend = "@Daten wurden in die Zwischenablage kopiert:\r\n\r\n{0} Zeile(n), {1} Spalte(n)\r\n\r\nDaten in Tabelle einfügen?";
                    public string T2_ResTableEditor_CopyClipboardAppendText = "@Daten wurden in die Zwischenablage kopiert:\r\n\r\n{0} Zeichen, {1} Zeilen\r\n\r\nDaten in Tabelle einfügen?";

                    // PDF Import
                    public string T1_PDFImportSaveTableTemplate = "@Das Tabellen-Template wurde erfolgreich gespeichert:\r\n\r\n{0}";
                    /// <summary>
                    /// No placeholders. It tells the user to draw a rectangle on the PDF page when
                    /// no table area is defined.
                    /// </summary>
                    public string T_PDFImportNoRectAreaAvailable = "@Aktuell ist keine Tabellenfläche definiert.\r\nBitte ziehen Sie hierfür ein Rechteck um die gewünschte Stelle auf der PDF-Seite.";

                    public string T_PDFImportNoPdfInfoAvailable = "@Aktuell sind keine PDF-Informationen vorhanden.\r\nBitte laden Sie eine PDF-Datei.";
                    public string T_NoEditRights = "@Sie besitzen keine Berechtigung, diesen Baustein zu bearbeiten";
                    public string T_ParameterNotAssigned = "@Dieser Parameter ist aktuell nicht zugeordnet!";

                    // SaveFileAs
                    public string T_LoadingProject_ = "@Projekt wird geladen...";
                    public string T_LoadingResults_ = "@Ergebnisse werden geladen...";
                    public string T_CreatingArchive_ = "@Archiv wird erstellt...";

                    public string T_InvalidPassword = "@Falsches Kennwort!";
                    public string T_MappingValueNotAssigned = "@{Wert nicht zugeordnet}";
                    public string T_VendorKeyNotAvailable = "@Der benötigte Herstellerschlüssel ist nicht vorhanden!";
                    /// <summary>
                    /// {0} is the maximum number of columns. The entry below is the unlimited
                    /// wording with no placeholder.
                    /// </summary>
                    public string T1_DropColumnsToAdd = "@Ziehen Sie bis zu {0} Spalte(n) in dieses Feld um diese auszuwählen";
                    public string T_DropColumnsToAdd = "@Ziehen Sie beliebig viele Spalten in dieses Feld um diese auszuwählen.";

                    /// <summary>
                    /// Describes the filter logic: conditions in one row are joined with AND, rows
                    /// with OR. For example, rows [A, B] and [C] match when A and B hold, or when C
                    /// holds.
                    /// </summary>
                    public string T_FilterLaneInfo = "@Ausgewählte Bedingungen in einer Reihe werden mit UND verknüpft, Bedingungen aus unterschiedlichen Reihen mit ODER.";

                    public string T_RefTableUnavailable = "@Die referenzierte Tabelle ist nicht verfügbar.\nMöglicherweise müssen übergeordnete Bausteine aktualisiert werden.";
                    public string T_BusyPreloadTable = "@Lade Vorschau...";

                    public string T_Preparing = "@Vorbereiten";
                    public string T1_Executing = "@{0} wird ausgeführt";
                    /// <summary>
                    /// {0} is the switch node name. The two entries report whether the branch below
                    /// runs or is skipped.
                    /// </summary>
                    public string T1_SwitchBranchRuns = "@{0}: Bedingung erfüllt - Zweig darunter wird ausgeführt";
                    public string T1_SwitchBranchSkipped = "@{0}: Bedingung nicht erfüllt - Zweig darunter wird übersprungen";
                    public string T1_Testing = "@{0} wird getestet";

                    public string T_RootNodeCanNotBeDeleted = "@Das Hauptelement kann nicht gelöscht werden";
                    public string T_Finishing_ = "@Fertigstellen...";
                    public string T_Aborting_ = "@Abbrechen...";
                    /// <summary>
                    /// {0} is the available program version.
                    /// </summary>
                    public string T1_NewApplicationVersionAvailable = "@Für dieses Programm steht eine aktuelle Version '{0}' zur verfügung";
                    public string T1_SavingTable = "@Tabelle '{0}' wird gespeichert";
                    public string T1_ExportingTable = "@Tabelle '{0}' wird exportiert";
                    public string T1_ExportingApp = "@Baustein '{0}' wird exportiert";
                    public string T_FinalizingExcel = "@Daten werden an Excel übergeben...";
                    public string T1_ExportResultBatchModeExporting = "@Ergebnis '{0}' wird exportiert";

                    /// <summary>
                    /// {0} is the icon resolution. The text reminds that a component needs both a
                    /// 16x16 and a 32x32 icon.
                    /// </summary>
                    public string T1_ChangeAppIconForResolution = "Sie haben das Baustein-Icon für die Auflösung '{0}' geändert. Achten Sie darauf, dass ein Baustein zwei Icons (16x16, 32x32) benötigt. ";
                    public string T_NoColumnsSelected = "@Keine Spalte ausgewählt";
                    public string T1_CalculatedColumnStatistic = "@Statistik für Spalte '{0}' wurde berechnet";
                    /// <summary>
                    /// {0} is the disconnected client. The text states that a new PIN applies from
                    /// then on.
                    /// </summary>
                    public string T1_McpClientDisconnected = "@Die Kopplung mit {0} wurde getrennt. Es gilt ab jetzt eine neue PIN.";
                    /// <summary>
                    /// The minimum-version messages take {0} as the project or component name and
                    /// {1} as the required program version.
                    /// </summary>
                    public string T2_ProjectRequiresVersionX = "@Das Projekt '{0}' benötigt mindestens die Programmversion {1}";
                    public string T2_NewerProgramVersionRequiredForExecute = "@Um den Baustein '{0}' auszuführen benötigen Sie mindestens die Programmversion {1}";
                    public string T2_NewerProgramVersionRequiredForInstall = "@Um den Baustein '{0}' zu installieren benötigen Sie mindestens die Programmversion {1}";
                    public string T_CannotUpdateWhileLoadingTemplates = "@Der Baustein kann erst upgedated werden, wenn alle Baustein-Vorlagen geladen sind";
                    public string T_NoTableSelected = "@Tabellenreferenz wurde nicht gefunden. Wählen Sie zuerst die Tabelle, aus der Sie Spalten auswählen möchten";

                    /// <summary>
                    /// The two login notices differ only by the closing advice to contact the
                    /// administrator.
                    /// </summary>
                    public string T_UpdateNotifierProxyLoginFailed = "@Da keine Proxy-Anmeldung erfolgte, werden Sie nicht\r\nautomatisch über verfügbare Updates informiert.\r\nBitte kontaktieren Sie Ihren Systemadministrator für die Proxy-Zugangsdaten.";
                    public string T_UpdateNotifierProxyLoginRejected = "@Da keine Proxy-Anmeldung erfolgte, werden Sie nicht\r\nautomatisch über verfügbare Updates informiert.";
                    /// <summary>
                    /// The T2 forms place a detail block {1} after a blank line. The T1 NoResult
                    /// forms leave it out and keep only the message {0}.
                    /// </summary>
                    public string T2_UpdateNotifierSystemProxyError = "@Aufgrund eines System-Proxy-Fehlers werden Sie nicht automatisch über verfügbare Updates informiert:\r\nMeldung '{0}'\r\n\r\n{1}\r\n\r\nBitte kontaktieren Sie Ihren Systemadministrator.";
                    public string T1_UpdateNotifierSystemProxyErrorNoResult = "@Aufgrund eines System-Proxy-Fehlers werden Sie nicht automatisch über verfügbare Updates informiert:\r\nMeldung '{0}'\r\n\r\nBitte kontaktieren Sie Ihren Systemadministrator.";
                    public string T2_UpdateNotifierManualProxyError = "@Aufgrund eines Fehlers werden Sie nicht automatisch über verfügbare Updates informiert:\r\nMeldung '{0}'\r\n\r\n{1}\r\n\r\nÜberprüfen Sie bitte die Proxy-Einstellungen [Menü Bearbeiten->Wartung->Proxy] oder\r\nkontaktieren Sie Ihren Systemadministrator.\r\n\r\nGeänderte Einstellungen werden beim nächsten Programmstart wirksam.";
                    public string T1_UpdateNotifierManualProxyErrorNoResult = "@Aufgrund eines Fehlers werden Sie nicht automatisch über verfügbare Updates informiert:\r\nMeldung '{0}'\r\n\r\nÜberprüfen Sie bitte die Proxy-Einstellungen [Menü Bearbeiten->Wartung->Proxy] oder\r\nkontaktieren Sie Ihren Systemadministrator.\r\n\r\nGeänderte Einstellungen werden beim nächsten Programmstart wirksam.";
                    /// <summary>
                    /// The hint texts each take one address value in {0}, except the proxy timeout
                    /// hint, which takes the IP in {0} and the port in {1}.
                    /// </summary>
                    public string T1_TimeOutHint_UPDATENOTIFIER = "@Vermutlich ist der UpdateNotifier auf '{0}' nicht erreichbar.";
                    public string T2_TimeOutHint_PROXY = "@Vermutlich läuft auf der angegebenen IP-Adresse '{0}' kein Proxy oder der Proxy-Port '{1}' ist falsch.";
                    public string T1_ProxyHint_403 = "@Vermutlich ist die URL '{0}' im Proxy gesperrt.";
                    public string T1_ProxyHint_404 = "@Adresse '{0}' wurde nicht gefunden";
                    public string T_ProxyHint_11001 = "@Vermutlich ist der Proxy-Server offline oder die eingetragene IP-Adresse ist falsch.";
                    public string T1_ProxyHint_4 = "@Vermutlich ist ist die URL '{0}' ungültig.";
                    public string T1_ProxyTestHostNotFound = "@Der Proxy-Host '{0}' konnte nicht aufgelöst werden. Bitte prüfen Sie die Proxy-Adresse in den Proxy-Einstellungen.";
                    public string T_ProxyTestNeedsAuth = "@Der Proxy verlangt eine Anmeldung. Bitte hinterlegen Sie über 'Proxy Authentifizierung…' gültige Zugangsdaten und testen Sie erneut.";
                    /// <summary>
                    /// Despite the digit-less name, this takes {0}, the maximum wait in seconds.
                    /// For example, 30 gives max. 30 s.
                    /// </summary>
                    public string T_ProxyTestInProgress = "@Prüfung läuft. Bitte warten… (max. {0} s)";
                    public string T1_GenerellProxyErrorMsg = "@Die Proxy-Anmeldung war erfolgreich, es ist jedoch ein Fehler aufgetreten:\r\nMeldung '{0}'\r\n\r\nBitte kontaktieren Sie Ihren Systemadministrator.";
                    /// <summary>
                    /// Both start with " - " so they read correctly when appended to preceding
                    /// text.
                    /// </summary>
                    public string T_ProxyLoginFailed = "@ - Anmeldung fehlgeschlagen.";
                    public string T_ProxyLoginSuceeded = "@ - Anmeldung erfolgreich.";

                    public string T_CheckProgramVersion = "@Nach neuer Programmversion suchen";
                    /// <summary>
                    /// {0} is the component name for the local check and the online query.
                    /// </summary>
                    public string T1_CheckAppVersion = "@Nach neuer Version für Baustein '{0}' suchen";
                    public string T1_CheckAppVersionOnline = "@Abfrage: Version für Baustein '{0}'";
                    public string T_NotAvailable = "@nicht verfügbar";
                    public string T_NotInstalled = "@nicht installiert";

                    public string T_ExecutionFinished = "@Ausführen beendet";

                    // FolderIsReadOnlyDlg
                    public string T1_FolderIsReadOnly = "@Das Verzeichnis '{0}' is Readonly";
                    /// <summary>
                    /// {0} is the project name and {1} the newer version it was created with.
                    /// </summary>
                    public string T2_ProjectCreatedUnderNewerVersion = "@Das Projekt '{0}' wurde mit einer neueren openAnalyzerX Version ({1}) erstellt. Das Projekt kann mit der installierten Version nicht geöffnet werden.";
                    public string T1_ResetNode = "@Baustein '{0}' wird mit Vorlage ersetzt";

                    public string T_FileCreatedAt = "@Datei wurde erstellt unter:";
                    public string T_FileResultButtonTooltip = "@Bitte klicken Sie hier, um die Datei im Datei-Explorer zu öffnen...";
                    public string T_ExceptionResultButtonTooltip = "@Bitte klicken Sie hier für weitere Informationen zum Fehler...";
                    public string T_CanOnlyReferenceResults = "@Sie können hier nur auf Ergebnisse und Eigenschaften von Bausteinen verweisen (keine Parameter). Bitte wählen Sie ein Ergebnis oder eine Eigenschaft eines Bausteins aus.";
                    /// <summary>
                    /// {0} is the source and {1} the target of the project conversion.
                    /// </summary>
                    public string T2_ConvertProject = "@Projektkonvertierung: {0} -> {1}";

                    public string T_ColMapMissingCols = "@Das Spaltenmapping (ausgewählte Spalten) enthält Spaltennamen, welche in der Tabelle nicht existieren.";
                    public string T_ColMapMissingColsQuestion = "@Sollen diese Spalten aus dem Spaltenmapping entfernt werden?";
                    /// <summary>
                    /// Header and footer for a missing-columns list. For example, with 12 missing
                    /// columns and 10 listed, the header shows [12] and the footer shows [2] more.
                    /// </summary>
                    public string T1_ColMapMissingColsListHeader = "@[{0}] fehlende Spalten:\r\n";
                    public string T1_ColMapMissingColsListFooter = "@ - und [{0}] weitere...";

                    /// <summary>
                    /// The first text says the layout was saved into the store; the second says the
                    /// store itself was saved. Both take the path as {0}.
                    /// </summary>
                    public string T1_TableLayoutSaveSuccess = "@Tabellen-Layout erfolgreich im [Store] gespeichert:\r\n\r\n{0}";

                    public string T1_TableLayoutStoreSaveSuccess = "@Tabellen-Layout [Store] erfolgreich gespeichert:\r\n\r\n{0}";

                    public string T_TableLayoutStoreCleared = "@Der Tabellen-Layout [Store] wurde erfolgreich geleert.";

                    /// <summary>
                    /// Paired texts for passing the layout to successors or not, taking it from the
                    /// predecessor or not, and the two take-over modes: replace the local layout or
                    /// insert into it.
                    /// </summary>
                    public string T_TableLayoutInheritanceInfo_Inherit = "@Layout wird an Nachfolger weitergegeben.";
                    public string T_TableLayoutInheritanceInfo_NotInherit = "@Layout wird [NICHT] an Nachfolger weitergegeben.";
                    public string T_TableLayoutInheritanceInfo_Pull = "@Layout wird von Vorgänger übernommen.";
                    public string T_TableLayoutInheritanceInfo_NotPull = "@Layout wird [NICHT] von Vorgänger übernommen.";
                    public string T_TableLayoutInheritanceInfo_Replace = "@Übername-Modus: Lokales Layout komplett ersetzen.";
                    public string T_TableLayoutInheritanceInfo_Import = "@Übername-Modus: Vorgänger-Layout in lokales Layout einfügen.";
                    public string T_ShowCodeSnippetsCopyMessage = "@Das angezeigte Beispiel-Skript wurde in die Zwischenablage kopiert.";
                    public string T1_ShowCodeSnippetsHelpNotAvailable = "@Für die Funktion [{0}] sind keine Hilfe-Inhalte verfügbar.";
                    public string T_ResultRestoreHandlerWait = "@Ergebnisse werden geladen/gespeichert...";
                    public string T_ResultViewBuildWait = "@Ergebnisse werden erzeugt...";

                    /// <summary>
                    /// The two success texts tell whether the update server was reached through the
                    /// configured proxy or directly.
                    /// </summary>
                    public string T_MaintenanceDialogProxyCheckSuccessProxy = "@Verbindungstest erfolgreich.\r\n\r\nDer Updateserver wurde über den konfigurierten Proxy erreicht.";
                    public string T_MaintenanceDialogProxyCheckSuccessDirect = "@Verbindungstest erfolgreich.\r\n\r\nDer Updateserver wurde direkt erreicht (es ist kein Proxy aktiv).";
                }
            }
        }
    }
}
