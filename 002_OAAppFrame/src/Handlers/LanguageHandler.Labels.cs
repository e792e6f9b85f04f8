/*
 * Holds the default German texts for labels, menu entries, dialog titles, tooltips, status lines,
 * error messages and command-line help, as public string fields of the class C_AllLabels nested in
 * LanguageHandler.C_AllText. Every field is an instance field with an initializer, so each new
 * C_AllLabels object starts with exactly these values and any code holding the object can replace
 * them. Most values begin with an @ character, which is stored as part of the text. Fields whose
 * text contains numbered composite-format placeholders such as {0} or {2} need that many
 * arguments, matched by index and not by the order in which the placeholders appear.
 */
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Text.RegularExpressions;

using OAAppFrame.Settings;


namespace OAAppFrame.Handlers
{
  public partial class LanguageHandler
  {

    // #######################################################################################################################################################################################################


    public partial class C_AllText
    {
      /// <summary>
      /// Declares nothing but string fields with initializers, and no constructor or methods, so an
      /// instance's state is only these fields. Each instance holds its own references, so
      /// assigning a new string to a field of one instance leaves every other instance and the
      /// initializer text unchanged.
      /// </summary>
      public class C_AllLabels
      {



        /// <summary>
        /// The digit after the leading T in many names matches the number of placeholders, for
        /// example T1_ at 30 with {0} and T3_ at 33 with {0} to {2}. Go by the text, though:
        /// several T_ fields below, such as 157 and 1008, still take an argument, and the T1_
        /// fields at 747 and 748 take none.
        /// </summary>
        public string T_CompressAfterExport  = "@Nach Export komprimieren (ZIP)";
        public string T_StartDebuggerStepPrepare  = "@Debugging Session wird vorbereitet...";
        public string T_StartDebuggerStepStart  = "@Starte openAnalyzerX Debugger Prozess...";
        /// <summary>
        /// Paired with the end marker on the next line. Both use the same layout and the same run
        /// of equals signs, so content printed between them reads as one framed block. Editing one
        /// without the other makes the frame uneven.
        /// </summary>
        public string T_TextDialogFileImportContentStart  = "@==== Inhalt START ================";
        public string T_TextDialogFileImportContentEnd  = "@==== Inhalt ENDE ================";
        /// <summary>
        /// Takes one argument, the line limit that was reached. Formatting with 500 gives '@...
        /// maximale Anzahl Zeilen erreicht (500).', with the stored @ kept at the front.
        /// </summary>
        public string T1_TextDialogFileImportTruncateMaxLen  = "@... maximale Anzahl Zeilen erreicht ({0}).";
        /// <summary>
        /// The export texts from here to 38 form one family: a catalogue-file line, a file count at
        /// 32, a per-file writing line at 33 and the outcome lines at 34 to 38. Several of the
        /// outcome lines start with the same '---&gt; ' arrow.
        /// </summary>
        public string T_HeadlessModeExportResultsCatalogue  = "@Schreibe ExportResults JSON Katalog Datei:";
        /// <summary>
        /// One argument, the number of export result files. With 4 the text ends '(Anzahl=4)...'.
        /// </summary>
        public string T1_HeadlessModeExportResults  = "@Schreibe ExportResult Dateien (Anzahl={0})...";
        /// <summary>
        /// Takes three arguments placed out of order. {0} goes in brackets, {2} comes next, and {1}
        /// ends the line, so formatting with ("1", "report.csv", "TABLE") gives '@[1] TABLE -
        /// Schreibe... report.csv'.
        /// </summary>
        public string T3_HeadlessModeExportResultWriting  = "@[{0}] {2} - Schreibe... {1}";
        /// <summary>
        /// Two arguments: {0} is the byte count and {1} the duration. Both are inserted as
        /// formatted text, so separators and time units come from the argument's own formatting
        /// under the current culture.
        /// </summary>
        public string T2_HeadlessModeExportResultWritingDone  = "@---> Fertig... {0} Bytes, Dauer: {1}";
        /// <summary>
        /// {0} is bracketed like the index in 33 and {1} closes the line. The text says that chart
        /// PNG export is skipped in headless mode.
        /// </summary>
        public string T2_HeadlessModeExportResultPNGChartSkipped  = "@[{0}] CHART-PNG - Übersprungen (PNG-Export im Headless-Modus nicht verfügbar): {1}";
        /// <summary>
        /// Takes only one argument, the byte count. Unlike 34 it has no duration slot, and the
        /// parenthesised note says that the file did not need to be copied.
        /// </summary>
        public string T1_HeadlessModeExportResultWritingSkipped  = "@---> Fertig... {0} Bytes (Datei musste nicht kopiert werden)";
        /// <summary>
        /// Uses the same {0}, {2}, {1} arrangement as 33, so the argument list built for 33 also
        /// fits here. Only the wording differs: it reports a file that does not exist.
        /// </summary>
        public string T3_HeadlessModeExportResultWritingFileNotExist  = "@[{0}] {2} - Datei existiert nicht... {1}";
        /// <summary>
        /// The arguments appear in reverse reading order. {1} is printed right after the arrow and
        /// {0}, the exception text, comes last after 'EXCEPTION: ', so the second argument passed
        /// is the first one a reader sees.
        /// </summary>
        public string T2_HeadlessModeExportResultWritingError  = "@---> FEHLER... {1} | Write_ProjectResultExportFile, EXCEPTION: {0}";
        /// <summary>
        /// 39 names a custom target directory and 40 a custom file name. 41 is the heading for the
        /// options that follow them.
        /// </summary>
        public string T_CustomSaveTarget  = "@Benutzerdefiniertes Speicherziel (Verzeichnis)";
        public string T_CustomName  = "@Benutzerdefinierter Dateiname";
        public string T_Options  = "@Optionen";
        /// <summary>
        /// Export result dialog and menu texts run to 53. 44 to 47 give one save title per result
        /// kind (chart, text, file, table). 48 and 49 differ only in the parenthesised limit to the
        /// current app.
        /// </summary>
        public string T_EditExportResult  = "@Export Ergebnis Einstellungen bearbeiten";
        public string T_SaveExportResultFile  = "@Export Ergebnis Datei speichern unter";
        public string T_SaveExportResultFileChartTask  = "@Chart Ergebnis speichern";
        public string T_SaveExportResultFileTextTask  = "@Text Ergebnis speichern";
        public string T_SaveExportResultFileFileTask  = "@Datei Ergebnis speichern";
        public string T_SaveExportResultFileTableTask  = "@Tabellen Ergebnis speichern";
        public string T_SaveAllExportResults  = "@Alle Export Ergebnisse speichern";
        public string T_SaveAllExportResultsAppNode  = "@Alle Export Ergebnisse speichern (nur aktueller Baustein)";
        /// <summary>
        /// 50 and 51 are the two opposite entries for removing an item from, or adding it to, the
        /// export results. 52 and 53 are the singular and plural headings.
        /// </summary>
        public string T_DiscardExportResult  = "@Nicht mehr als Export Ergebnis verwenden";
        public string T_UseAsExportResult  = "@Als Export Ergebnis verwenden";
        public string T_ExportResult  = "@Export Ergebnis";
        public string T_ExportResults  = "@Export Ergebnisse";
        /// <summary>
        /// The two \r\n pairs leave an empty line between the heading and the directory {0}, so a
        /// long path starts on its own line in multi-line output.
        /// </summary>
        public string T1_SpeedTestResult_TargetDir  = "@Zielverzeichnis:\r\n\r\n{0}";
        /// <summary>
        /// 55 and 56 each take the test data size as {0}. 56 adds that the small-files variant was
        /// used.
        /// </summary>
        public string T1_SpeedTestResult_TestDataSize  = "@Test-Daten Größe: {0}";
        public string T1_SpeedTestResult_TestDataSizeSmall  = "@Test-Daten Größe: {0} (kleine Dateien)";
        /// <summary>
        /// 57 and 59 take one measured figure each, for reading and writing.
        /// </summary>
        public string T1_SpeedTestResult_Read  = "@Lesen: {0}";
        /// <summary>
        /// Two arguments: {0} is the measured read figure and {1} how many times the small files
        /// were read. 60 mirrors this for writing.
        /// </summary>
        public string T2_SpeedTestResult_ReadSmall  = "@Lesen: {0} (kleine Dateien, {1} mal)";
        public string T1_SpeedTestResult_Write  = "@Schreiben: {0}";
        public string T2_SpeedTestResult_WriteSmall  = "@Schreiben: {0} (kleine Dateien, {1} mal)";
        /// <summary>
        /// {0} is the total elapsed time of the whole test.
        /// </summary>
        public string T1_SpeedTestResult_TimeTotal  = "@Zeit (total): {0}";
        /// <summary>
        /// The embedded \r\n splits the title onto two lines, with the read/write note in
        /// parentheses on the second line.
        /// </summary>
        public string T_TaskSpeedTest  = "@Performance Test\r\n(DB Lesen/Schreiben)";
        /// <summary>
        /// The step labels 63 to 66 carry fixed positions from [1/4] to [4/4]. Nothing computes the
        /// fraction, so adding or removing a step means renumbering all four texts. The cleanup
        /// label at 67 has no number and stands outside that count.
        /// </summary>
        public string T_TaskSpeedTestStepWrite  = "@[1/4] ... Test: Schreiben";
        public string T_TaskSpeedTestStepWriteSmall  = "@[2/4] ... Test: Schreiben (kleine Dateien)";
        public string T_TaskSpeedTestStepRead  = "@[3/4] ... Test: Lesen";
        public string T_TaskSpeedTestStepReadSmall  = "@[4/4] ... Test: Lesen (kleine Dateien)";
        public string T_TaskSpeedTestStepCleanup  = "@Daten bereinigen...";

        public string T_Replace  = "Ersetzen";

        /// <summary>
        /// 71 is the heading for the release notes and 72 the menu entry that shows them. The
        /// ellipsis marks an entry that leads to a further view.
        /// </summary>
        public string T_ReleaseNotes  = "@Release Notes";
        public string T_ShowReleaseNotesDialog_  = "@Release Notes anzeigen...";
        /// <summary>
        /// {0} is a path. 74 takes a language file name {0} and a hit count {1} framed by dashes,
        /// so ("en.txt", 3) gives '@---- Sprachdatei: en.txt (3 Treffer) ----'. The header at 75
        /// says the listed entries were probably not yet localized.
        /// </summary>
        public string T1_LangFileIssuePath  = "@Pfad... {0}";
        public string T2_LangFileIssueFile  = "@---- Sprachdatei: {0} ({1} Treffer) ----";
        public string T_LangFileIssueHeader  = "@Folgende Sprachdatei-Einträge wurden vermutlich noch nicht lokalisiert:";
        /// <summary>
        /// 76 and 77 are separate labels for a tree node and an app, with different German words.
        /// </summary>
        public string T_Node  = "@Knoten";
        public string T_App  = "@Baustein";
        /// <summary>
        /// Translation dialog captions run to 82: the item list, source and target language, a
        /// language-ID hint and the title. 85 repeats the title wording in a separate field for the
        /// localization table task.
        /// </summary>
        public string T_DeepLTranslateDialogItemList  = "@Inhalte";
        public string T_DeepLTranslateDialogFrom  = "@Von";
        public string T_DeepLTranslateDialogTo  = "@Nach";
        public string T_DeepLTranslateLangID  = "@(Sprach-ID)";
        public string T_DeepLTranslateDialogTitle  = "@DeepL Übersetzung";
        /// <summary>
        /// One argument, the development language ID, printed after 'DEV Sprach-ID = '.
        /// </summary>
        public string T1_LocalizationEditorAppTemplateLangID  = "@DEV Sprach-ID = {0}";
        /// <summary>
        /// Localization table editor texts run to 94. 89/90 and 91/92 come in pairs, and their
        /// parenthesised suffix says whether the action applies to a column or a single cell.
        /// </summary>
        public string T_LocalizationTableEditorHeader  = "@Lokalisierungs-Editor";
        public string T_LocalizationTableDeepLTask  = "@DeepL Übersetzung";
        /// <summary>
        /// 86 and 625 hold the same text in separate fields, so changing one does not change the
        /// other.
        /// </summary>
        public string T_LocalizationTableAddMessage  = "@Message-ID hinzufügen";
        public string T_LocalizationTableMessageID  = "@Message-ID";
        public string T_LocalizationTableLanguageID  = "@Sprach-ID";
        public string T_LocalizationTableLockColumn  = "@Sperren (Spalte)";
        public string T_LocalizationTableUnlockColumn  = "@Entsperren (Spalte)";
        public string T_LocalizationTableRequestDeepLCell  = "@DeepL Übersetzung abfragen (Zelle)";
        public string T_LocalizationTableRequestDeepLColumn  = "@DeepL Übersetzung abfragen (Spalte)";
        /// <summary>
        /// {0} is printed inside single quotes after the 'Message-ID' label.
        /// </summary>
        public string T1_LocalizationMessageID  = "@Message-ID '{0}'";
        public string T_LocalizationMessages  = "@Messages";
        public string T_SplashStatusInitAppStore  = "@Initialisiere App-Store...";
        public string T_SplashStatusStartupFinished  = "@Startup abgeschlossen...";
        public string T_SplashStatusCreateUserView  = "@Erzeuge UserView...";
        public string T1_SplashStatusCopyAppTemplate  = "@Kopiere App Template: {0}...";
        /// <summary>
        /// 99 is the dialog title and 100 the introduction above the list of apps that could not be
        /// loaded at startup. The introduction asks the user to send that list to support.
        /// </summary>
        public string T_StartupAppsNotAvailableTitle  = "@Bausteine nicht verfügbar";
        public string T_StartupAppsNotAvailableIntro  = "@Die folgenden Bausteine konnten beim Start nicht geladen werden. Bitte wenden Sie sich mit dieser Liste an den Support.";
        public string T4_StartupAppsNotAvailableLine  = "@{0} ({1}, Version {2}) - Fehlernummer {3}";
        public string T_SplashStatusWaitingForInstalledDirUnpack  = "@Warte auf App-Installation durch anderen Prozess...";
        public string T_SplashStatusInitComponents  = "@Initialisiere Komponenten...";
        public string T_SplashStatusInitHandles  = "@Initialisiere Handles...";
        public string T_SplashStatusInitApplication  = "@Initialisiere Applikation...";
        /// <summary>
        /// 106 analyses the whole project tree and 107 one branch.
        /// </summary>
        public string T_TreeAnalysis  = "@Projektbaum analysieren";
        public string T_BranchAnalysis  = "@Zweig analysieren";
        /// <summary>
        /// 108 is the title for license or certificate errors. 109 is the title for the case where
        /// no apps were loaded at startup.
        /// </summary>
        public string T_LicenseCertIssuesDialogTitle  = "@Lizenzierungs- oder Zertifikat-Fehler";
        public string T_StartupNoAppsTitle  = "@Keine Apps geladen";
        /// <summary>
        /// 110 and 111 hold the same text but are separate fields, so each can be changed on its
        /// own. The same holds for other equal pairs in this class, such as T_Abort at 457 and
        /// T_Cancel at 485.
        /// </summary>
        public string T_ClearProjectWorkDir  = "@Eintrag entfernen";
        public string T_ClearProjectCulture  = "@Eintrag entfernen";
        /// <summary>
        /// 112 opens a directory selection, matching the work directory entry that 110 removes.
        /// </summary>
        public string T_SelectProjectWorkDir  = "@Verzeichnis auswählen...";
        /// <summary>
        /// {0} comes first and is followed by a colon, so it acts as a prefix naming what the
        /// license information belongs to.
        /// </summary>
        public string T1_LicenseInfoContextMenu  = "@{0}: Lizenzinformationen anzeigen...";
        public string T_RestartErrorTitle  = "@openAnalyzerX Neustart (Fehler)";
        /// <summary>
        /// 115 and 116 are the plain title and the error title for saving user settings and
        /// restarting.
        /// </summary>
        public string T_SaveUserSettingsRestart  = "@Benutzer-Einstellungen Speichern, Neustart";
        public string T_SaveUserSettingsRestartError  = "@Benutzer-Einstellungen Speichern, Neustart (Fehler)";
        /// <summary>
        /// The resource pool titles from 117 to 123 share the 'Ressourcenpool: ' prefix. The error
        /// titles at 118 to 120 repeat the plain titles at 121, 123 and 122 with ' (Fehler)'
        /// appended. 117 is an error title with no plain counterpart.
        /// </summary>
        public string T_ResourcePoolDeleteRootFolderErrorDialogTitle  = "@Ressourcenpool: Löschvorgang nicht erlaubt";
        public string T_ResourcePoolPasteClipboardErrorDialogTitle  = "@Ressourcenpool: Einfügen aus Zwischenablage (Fehler)";
        public string T_ResourcePoolDeleteErrorDialogTitle  = "@Ressourcenpool: Löschen von Dateien/Verzeichnissen (Fehler)";
        public string T_ResourcePoolDropRecordsErrorDialogTitle  = "@Ressourcenpool: Dateien verschieben (Fehler)";
        public string T_ResourcePoolPasteClipboardDialogTitle  = "@Ressourcenpool: Einfügen aus Zwischenablage";
        public string T_ResourcePoolDropRecordsDialogTitle  = "@Ressourcenpool: Dateien verschieben";
        public string T_ResourcePoolDeleteDialogTitle  = "@Ressourcenpool: Löschen von Dateien/Verzeichnissen";
        /// <summary>
        /// 124 and 125 follow the same plain/error pattern for the dialog that jumps to a table
        /// row.
        /// </summary>
        public string T_GotoTableRowDialogTitle  = "@Gehe zu Tabellenzeile";
        public string T_GotoTableRowDialogTitleError  = "@Gehe zu Tabellenzeile (Fehler)";
        public string T_ViewSourcecodeDialogTitle  = "@Baustein Script anzeigen (Quellcode)";
        /// <summary>
        /// Builds a four-line header, one line per \r\n, and each line starts with the literal
        /// token [__COMM__]. {0} is the app name, {2} the GlobalID, {3} the version and {1} the
        /// script, so the script is printed last although it is passed second. ("A", "s1", "G",
        /// "1.0") gives lines ending 'A', 'G', '1.0' and 's1'.
        /// </summary>
        public string T4_ViewSourcecodeHeader  = "@[__COMM__] Quellcode von Baustein: '{0}'\r\n[__COMM__] GlobalID: '{2}'\r\n[__COMM__] Version: '{3}'\r\n[__COMM__] Script: '{1}'";
        /// <summary>
        /// Three-line form without a script line, and here the arguments follow reading order: {0}
        /// name, {1} GlobalID, {2} version. Because {1} means the script in 127 but the GlobalID
        /// here, one argument list cannot serve both texts.
        /// </summary>
        public string T3_ViewSourcecodeHeader  = "@[__COMM__] Quellcode von Baustein: '{0}'\r\n[__COMM__] GlobalID: '{1}'\r\n[__COMM__] Version: '{2}'";
        /// <summary>
        /// Column statistics detail texts. 130 to 132 end in a colon, ready to stand before a
        /// value.
        /// </summary>
        public string T_GroupColumnDetailsTitle  = "@Spalten-Statistik (Details)";
        public string T_GroupColumnDetailsCountTotal  = "@Anzahl Gruppen (total):";
        public string T_GroupColumnDetailsCountListed  = "@Anzahl (gelistet):";
        public string T_GroupColumnDetailsCountQuotaSelected  = "@Anzahl/Anteil (sel.):";
        /// <summary>
        /// OCR texts: 133 covers the unavailable case, 138 is the task title, and 139/140 are the
        /// two recognition outcomes.
        /// </summary>
        public string T_OcrNotAvailable  = "@OCR Modus nicht verfügbar";
        /// <summary>
        /// 134 and 135 are the titles for an empty password and for two entries that do not match.
        /// They pair with the password fields labelled at 479 and 480.
        /// </summary>
        public string T_DialogTitlePasswordEmptyError  = "@Fehler: Passwort leer";
        public string T_DialogTitlePasswordMismatchError  = "@Fehler: Passwort Übereinstimmung";
        /// <summary>
        /// 136 opens a tutorial video and 137 refreshes the list of video URLs.
        /// </summary>
        public string T_OpenTutorialVideo_  = "@Tutorial Video öffnen...";
        public string T_RefreshTutorialVideos  = "@Tutorial Video URLs aktualisieren";
        public string T_OcrTaskTitle  = "@Texterkennung (OCR)...";
        public string T_OcrConfLevelError  = "@Nicht erkannt";
        public string T_OcrConfLevelOk  = "@Erkannt";
        /// <summary>
        /// 141 labels the option that shows the system config in the user settings editor. 142
        /// explains the (**) marker that flags values overridden by user settings.
        /// </summary>
        public string T_PropertyEditorUserSettingsShowSystemConfig  = "@System-Config anzeigen";
        public string T_SystemSettingsViewerInfoLabel  = "@(**) Durch Benutzer-Einstellungen überschrieben";
        /// <summary>
        /// Command-line help runs to 156. It starts with a header whose {0} is the version,
        /// followed by one line per option or command. Each line pairs a German description with
        /// literal syntax. Changing a flag here changes only the help text, so it must stay equal
        /// to the flags the program actually accepts.
        /// </summary>
        public string T1_HeadlessModeHelpHeader  = "@Northwind openAnalyzerXCL v{0} - Kommandozeilen Parameter";
        public string T_HeadlessModeHelpParamHelp  = "@Kommandozeilen Parameter Hilfe anzeigen: -h";
        public string T_HeadlessModeHelpProjectFile  = "@Projektdatei:  -p \"projektdatei_pfad\"";
        /// <summary>
        /// -cu sets a culture such as de-DE or en-US for the whole project run. -par0cu at 151 sets
        /// a culture for one parameter only.
        /// </summary>
        public string T_HeadlessModeHelpProjectCulture  = "@Sprachkultur für Projekt-Ausführung:  -cu \"culture_name\" (zB. \"de-DE\", \"en-US\")";
        /// <summary>
        /// The doubled backslashes in the literal become single ones, so the example path reads
        /// C:\temp\workdir. The escaped quotes print as plain double quotes.
        /// </summary>
        public string T_HeadlessModeHelpProjectExecuteWorkDir  = "@Arbeitsverzeichnis für Projekt-Ausführung:  -cwd \"verzeichnis_pfad\" (zB. \"C:\\temp\\workdir\")";
        /// <summary>
        /// Parameters are given as a -parN flag followed by a quoted value, with pairs separated by
        /// spaces, for example -par0 "val0" -par1 "val1".
        /// </summary>
        public string T_HeadlessModeHelpParamAndValues  = "@Parameter und Werte (getrennt durch Leerzeichen):  -par0 \"val0\" -par1 \"val1\" -par3 \"val3\"";
        /// <summary>
        /// Adding L to a parameter flag marks a list value split on the default delimiter ';', so
        /// -par0L "a;b;c" holds three items. 150 adds -par0DL to name another delimiter, here '|'.
        /// </summary>
        public string T_HeadlessModeHelpListParam  = "@Listen-Parameter L (Default Trennzeichen):  -par0L \"val0;val1;val2\"";
        public string T_HeadlessModeHelpListParamCustomDelimiter  = "@Listen-Parameter L (Custom Trennzeichen DL):  -par0L \"val0|val1|val2\" -par0DL \"|\"";
        public string T_HeadlessModeHelpListParamCulture  = "@Sprachkultur für Parameter:  -par0cu \"culture_name\" (zB. \"de-DE\", \"en-US\")";
        /// <summary>
        /// -par0fr supplies a date/time pattern such as yyyy-MM-dd HH:mm:ss or dd/MM/yyyy for a
        /// date or time parameter.
        /// </summary>
        public string T_HeadlessModeHelpListParamFormat  = "@Formatvorlage für Date/Time-Parameter:  -par0fr \"format\" (zB. \"yyyy-MM-dd HH:mm:ss\", \"dd/MM/yyyy\")";
        /// <summary>
        /// The four command words are EXECUTE, PARAMETERS, RESULTS and EXPORT-CATALOG, and each
        /// takes -p with a project file. Square brackets mark optional parts: EXECUTE alone lists
        /// parameters and a culture, and RESULTS has the optional -service switch.
        /// </summary>
        public string T_HeadlessModeHelpExecuteProject  = "@Projektdatei ausführen:  EXECUTE -p \"projektdatei_pfad\" [Parameter und Werte] [Sprachkultur für Projekt]";
        public string T_HeadlessModeHelpGetParamInfo  = "@Infos zu Projekt-Parametern auflisten:  PARAMETERS -p \"projektdatei_pfad\"";
        public string T_HeadlessModeHelpGetResultInfo  = "@Ergebnis-Vorschau auflisten:  RESULTS -p \"projektdatei_pfad\" [-service]";
        public string T_HeadlessModeHelpGetExportCatalog  = "@Export-Katalog JSON erstellen:  EXPORT-CATALOG -p \"projektdatei_pfad\"";
        /// <summary>
        /// Although named T_, 157 and 158 each take one argument {0}, shown in parentheses before
        /// the colon. 159 and 161 indent list entries with two spaces and a dash.
        /// </summary>
        public string T_HeadlessModeResultsProjectResults  = "@Projektergebnisse ({0}):";
        public string T_HeadlessModeResultsExportResults  = "@Export-Ergebnisse ({0}):";
        public string T_HeadlessModeResultsEntry  = "@  - {0}";
        /// <summary>
        /// Three arguments: {0} the entry, {1} in square brackets, and {2} appended with no
        /// separator. Any space before {2} must therefore come from the argument itself, and ("a",
        /// "CSV", "") gives '@  - a [CSV]'.
        /// </summary>
        public string T_HeadlessModeResultsExportEntry  = "@  - {0} [{1}]{2}";
        public string T_HeadlessModeResultsExportCatalogEntry  = "@  - {0} [ExportCatalog]";
        /// <summary>
        /// 162 and 163 take the path of the written file as {0}, despite the T_ prefix.
        /// </summary>
        public string T_HeadlessModeResultsPreviewWritten  = "@Vorschau-Datei geschrieben: {0}";
        public string T_HeadlessModeExportCatalogWritten  = "@Export-Katalog JSON geschrieben: {0}";
        /// <summary>
        /// Reports that no export setups exist and that an empty catalogue was still written.
        /// </summary>
        public string T_HeadlessModeExportCatalogEmpty  = "@Keine Export-Setups konfiguriert. Leerer Katalog erstellt.";
        /// <summary>
        /// 165 heads the list of assigned parameter values. 166 takes the run time as {0}.
        /// </summary>
        public string T_HeadlessModeAssignedParamValues  = "@Zugewiesene Parameterwerte:";
        public string T1_HeadlessModeRuntime  = "@Laufzeit: {0}";
        public string T_HeadlessModeHelpRequested  = "@Kommandozeilen-Hilfe (-h) angefordert...";
        /// <summary>
        /// App status texts. 168 states that the app is not licensed and cannot be run, 169 puts
        /// the current language {0} in brackets, and 170 says an update is available.
        /// </summary>
        public string T_AppNodeLicensed  = "@Dieser Baustein ist nicht lizensiert. Er kann nicht ausgeführt werden.";
        public string T1_AppHasNoLocalizationAvailable  = "@Keine Lokalisierung für die aktuelle Sprache [{0}].";
        public string T_AppNodeUpdateAvailable  = "@Dieser Baustein kann aktualisiert werden.";
        public string T_ConvertAnalysisUpdatePleaseWait  = "@Baustein-Ressource wird aktualisiert...";
        public string T_Optional  = "@Optional";
        /// <summary>
        /// Table search texts. 173/174 are the backward and forward titles. 175 to 178 label the
        /// input for each match mode: regular expression, condition, wildcard and plain search
        /// term.
        /// </summary>
        public string T_SearchTableTaskTitleUp  = "@Suche (zurück)";
        public string T_SearchTableTaskTitleDown  = "@Suche (vor)";
        public string T_SearchTableModeRegex  = "@Regulärer Ausdruck:";
        public string T_SearchTableModeCondition  = "@Bedingung:";
        public string T_SearchTableModeWildcard  = "@Platzhalter Ausdruck:";
        public string T_SearchTableModeContains  = "@Suchbegriff:";
        public string T_SearchTableAddCurrentSearchHistory  = "@Aktuelle Suche hinzufügen";
        public string T1_FreezeAppExceptionsCollected  = "@Folgende Fehler (Exceptions) wurden beim Einfrieren des Bausteins '{0}' gesammelt:";
        public string T1_FreezeAppExceptionsDialogTitle  = "@Baustein '{0}' Einfrieren: Exceptions";
        public string T_FrozenResultsUnavailableTitle  = "@Eingefrorene Ergebnisse nicht verfügbar";
        public string T2_WaitForResultStoreIdle  = "@Ergebnis {0} von {1} wird eingefroren...";
        /// <summary>
        /// 184, 340 and 1007 hold the same text in three separate fields.
        /// </summary>
        public string T_AutoWordWrap  = "@Automatischer Zeilenumbruch";
        /// <summary>
        /// 185 is the locked state, and 186/187 are the lock and unlock actions.
        /// </summary>
        public string T_Locked  = "@Gesperrt";
        public string T_Lock  = "@Sperren";
        public string T_UnLock  = "@Entsperren";
        /// <summary>
        /// Labels for the start-file export dialog, each ending in a colon before its field.
        /// </summary>
        public string T_ExportBatchFileDialogParamInfo  = "@Projektparameter Informationen:";
        public string T_ExportBatchFileDialogCommand  = "@Kommandozeile:";
        public string T_ExportBatchFileDialogPath  = "@Pfad für Export-Datei:";
        public string T_ExportFilterCriteria  = "@Filterkriterien Report erstellen";
        /// <summary>
        /// 192 exports app signatures. 193 and 194 find custom apps in the project and title their
        /// list.
        /// </summary>
        public string T_ExportAppSignatures_  = "@App-Signaturen exportieren...";
        public string T_FindCustomApps_  = "@Custom-Apps im Projekt ermitteln...";
        public string T_CustomAppsInProject  = "@Custom-Apps im Projekt";
        /// <summary>
        /// The three custom-app groups at 195 to 197 each take the group size {0}, shown in
        /// parentheses before the colon that opens the list. 208 takes an error number.
        /// </summary>
        public string T1_CustomAppsExportable  = "@Für den Sammler geeignet ({0}):";
        public string T1_CustomAppsNotUsable  = "@Nicht verwendbar ({0}):";
        public string T1_CustomAppsOtherFamily  = "@Passen nicht zum geladenen Herstellerschlüssel oder seiner Familie ({0}):";
        /// <summary>
        /// 198/199 set and clear a reviewed mark. 204 and 205 head the reviewed and not-reviewed
        /// lists with their size {0}, and 206/207 give the counts of included and excluded
        /// signatures.
        /// </summary>
        public string T_ProjectAppnodeMarkReviewed  = "@Custom-App als geprüft markieren";
        public string T_ProjectAppnodeUnmarkReviewed  = "@Prüfmarkierung entfernen";
        /// <summary>
        /// Customer legacy list dialog: the menu entry, then the master key, customer and target
        /// file labels.
        /// </summary>
        public string T_CreateCustomerLegacyList_  = "@Kunden-Legacy-Liste erstellen...";
        public string T_CustomerLegacyListMasterKey  = "@Master-Schlüssel";
        public string T_CustomerLegacyListCustomer  = "@Kunde";
        public string T_CustomerLegacyListTarget  = "@Zieldatei";
        public string T1_CustomerLegacyListReviewed  = "@Geprüft, wird aufgenommen ({0}):";
        public string T1_CustomerLegacyListNotReviewed  = "@Nicht geprüft, wird nicht aufgenommen ({0}):";
        public string T1_CustomerLegacyListCountReviewed  = "@Anzahl aufgenommener Signaturen: {0}";
        public string T1_CustomerLegacyListCountNotReviewed  = "@Anzahl nicht aufgenommener Signaturen: {0}";
        public string T1_CustomAppsErrorNumber  = "@Fehlernummer {0}";
        /// <summary>
        /// 209 saves the export result catalogue and 210 opens the export directory.
        /// </summary>
        public string T_SaveExportResultReportFile  = "@Export Ergebnis Katalog speichern";
        public string T_OpenExportResultTargetFolder  = "@Export Verzeichnis öffnen";
        public string T_LogicalAnd  = "@[UND]";
        public string T_LogicalOr  = "@[ODER]";
        public string T2_FunctionResultDialogHeaderFilter  = "@{0} Reihe(n) | {1} Bedingunge(n)";
        /// <summary>
        /// Hint that new content is available and that the download center opens on double-click.
        /// 215 is the title for errors during update-all.
        /// </summary>
        public string T_NewContentAvailable  = "@Neue Inhalte verfügbar. Sie können das Download-Center hier per Doppelklick öffnen.";
        public string T_DownloadCenterUpdateAllErrors  = "@Fehler beim Aktualisieren";
        /// <summary>
        /// Release handling actions for an app run to 220: toggle the release-candidate flag, sign
        /// again, take over one or all occurrences, and undo a take-over.
        /// </summary>
        public string T_ProjectAppnodeToggleRelease  = "@Toggle: Release-Kandidat Flag";
        public string T_ProjectAppnodeSignAgain  = "@App neu signieren";
        public string T_ProjectAppnodeTakeOver  = "@App übernehmen";
        public string T_ProjectAppnodeTakeOverAll  = "@App übernehmen (alle Vorkommen im Projekt)";
        public string T_ProjectAppnodeUndoTakeOver  = "@App-Übernahme rückgängig machen";
        /// <summary>
        /// Release-candidate extraction texts run to 233. 222 is the button form of 221, with \r\n
        /// before the parenthesised part so it wraps onto two lines, and 224 is the menu form with
        /// an ellipsis. 233 takes the number of selected items.
        /// </summary>
        public string T_ProjectExtractReleaseCandidateApps  = "@Vorlagen-Updates extrahieren (Release-Kandidaten)";
        public string T_ProjectExtractReleaseCandidateAppsButton  = "@Updates extrahieren\r\n(Release-Kandidaten)";
        public string T_ProjectExtractReleaseCandidateAppsErrors  = "@Fehler beim Export von Vorlagen-Dateien";
        public string T_ProjectExtractReleaseCandidateApps2_  = "@Vorlagen-Updates extrahieren...";
        public string T_ProjectExtractReleaseCandidatesTree  = "@Release-Kandidaten (App Nodes):";
        public string T_ProjectExtractReleaseCandidateDescription  = "@Release-Notes:";
        public string T_ProjectExtractReleaseCandidatesOutputPath  = "@Zielverzeichnis:";
        public string T_ProjectExtractReleaseCandidatesDescription  = "@Beschreibung:";
        public string T_ProjectExtractReleaseCandidatesKeywords  = "@Schlagworte:";
        public string T_ProjectExtractReleaseCandidatesCategory  = "@Gruppe:";
        public string T_ProjectExtractReleaseCandidatesVersionOnline  = "@Version (Online):";
        public string T_ProjectExtractReleaseCandidatesSelect  = "@Auswählen:";
        public string T1_ProjectExtractReleaseSelectedInfo  = "@Anzahl ausgewählt: {0}";
        /// <summary>
        /// Script test and search texts. 235 and 238 are two-line button forms of 234 and 236,
        /// split by \r\n before the parenthesis. 237 widens the search to every script in the app
        /// store.
        /// </summary>
        public string T_ProjectTestScripts  = "@Projektbaum testen (Baustein-Skripte)";
        public string T_ProjectTestScriptsButton  = "@Projektbaum testen\r\n(Baustein-Skripte)";
        public string T_ProjectSearchScripts  = "@Projektbaum durchsuchen (Baustein-Skripte)";
        public string T_AppStoreSearchScripts  = "@App-Store durchsuchen (Alle Baustein-Skripte)";
        public string T_ProjectSearchScriptsButton  = "@Projektbaum durchsuchen\r\n(Baustein-Skripte)";
        public string T_ProjectTestScripts2_  = "@Skripte testen...";
        /// <summary>
        /// {0} is the number of script errors, shown inside the title's parentheses.
        /// </summary>
        public string T1_ProjectTestScriptsResultTitle  = "@Projekt Testergebnisse (Baustein-Skriptfehler: {0})";
        public string T_ProjectSearchScriptsResultTitle  = "@Projekt Suchergebnisse (Baustein-Skripte)";
        public string T_AppStoreSearchScriptsResultTitle  = "@App-Store Suchergebnisse (Alle Baustein-Skripte)";
        /// <summary>
        /// Three arguments: {0} the search text in quotes, {1} the regex flag and {2} the
        /// case-sensitivity flag. Booleans format as True and False, so ("abc", true, false) shows
        /// 'Regex=True, CaseSensitiv=False'.
        /// </summary>
        public string T3_ProjectSearchScriptsResultTextHeader  = "@Die Suche nach '{0}' (Regex={1}, CaseSensitiv={2}) liefert folgende Ergebnisse:";
        /// <summary>
        /// Free-text search dialog texts run to 252, and 244 shows the number of selected columns
        /// as {0}. 249 is worded as 'ignore upper/lower case', so its checked state means the
        /// opposite of T_CaseSensitve at 852.
        /// </summary>
        public string T1_TableFreeTextSearchDialogColCount  = "@Ausgewählt: {0}";
        public string T_TableFreeTextSearchDialogGroupColumns  = "@Spalten (Suche)";
        public string T_TableFreeTextSearchDialogGroupSettings  = "@Sucheinstellungen";
        public string T_TableFreeTextSearchDialogPattern  = "@Suchbegriff:";
        public string T_TableFreeTextSearchDialogCriterion  = "@Suchkriterium:";
        public string T_TableFreeTextSearchDialogCheckCase  = "@Groß-/Kleinschreibung ignorieren";
        public string T_TableFreeTextSearchDialogCheckTrim  = "@Textinhalte trimmen (Leerzeichen)";
        public string T_TableFreeTextSearchDialogTitle  = "@Freitextsuche";
        public string T_TableFreeTextSearch  = "@Filtern (Freitext)";
        public string T1_ProjectTestScriptsResultReportDateTime  = "@Zeitpunkt der Auswertung: {0}";
        public string T1_ProjectTestScriptsResultAppDisplayName  = "@Baustein Name: {0}";
        public string T1_ProjectTestScriptsResultAppLocal  = "@Local ID: {0}";
        public string T1_ProjectTestScriptsResultAppGlobal  = "@Global ID: {0}";
        /// <summary>
        /// Section headings of the script test report: the apps with script errors, their
        /// exceptions, and their path in the project tree. 260 shows the error log as text.
        /// </summary>
        public string T_ProjectTestScriptsResultTree  = "@Bausteine mit Skriptfehlern:";
        public string T_ProjectTestScriptsExceptions  = "@Fehler (Exceptions):";
        public string T_ProjectTestScriptsPathTree  = "@Baustein-Pfad (Projektbaum):";
        public string T_ProjectTestScriptsButtonText  = "@Fehlerprotokoll anzeigen (Text)";
        /// <summary>
        /// PDF file facts, one value each: page count, size, date, author and the producing app.
        /// </summary>
        public string T1_PDFImport_FileInfoPage  = "@Anzahl Seiten: {0}";
        public string T1_PDFImport_FileInfoSize  = "@Dateigröße: {0}";
        public string T1_PDFImport_FileInfoDate  = "@Datum: {0}";
        public string T1_PDFImport_FileInfoAuthor  = "@Autor: {0}";
        public string T1_PDFImport_FileInfoApp  = "@App: {0}";
        /// <summary>
        /// 266 to 276 are context menu entries for adding, removing and resetting the column and
        /// row separators on a PDF page. They also clear the marked area, save it as a table
        /// template or load one.
        /// </summary>
        public string T_PDFImport_ContextMenuDelHandle  = "@Trenner zurücksetzen...";
        public string T_PDFImport_ContextMenuDelHandleCol  = "@Spalten-Trenner entfernen";
        public string T_PDFImport_ContextMenuDelHandleColAll  = "@Alle Spalten-Trenner zurücksetzen...";
        public string T_PDFImport_ContextMenuAddHandleCol  = "@Spalten-Trenner hinzufügen";
        public string T_PDFImport_ContextMenuDelHandleRow  = "@Zeilen-Trenner entfernen";
        public string T_PDFImport_ContextMenuDelHandleRowAll  = "@Alle Zeilen-Trenner zurücksetzen...";
        public string T_PDFImport_ContextMenuDelHandleRowColAll  = "@Alle Zeilen- und Spalten-Trenner zurücksetzen...";
        public string T_PDFImport_ContextMenuClearGfx  = "@Markierten Bereich und alle Trenner löschen...";
        public string T_PDFImport_ContextMenuSaveGfx  = "@Markierten Bereich und alle Trenner als Template speichern...";
        public string T_PDFImport_ContextMenuLoadGfx  = "@Tabellen-Template laden...";
        public string T_PDFImport_ContextMenuAddHandleRow  = "@Zeilen-Trenner hinzufügen";
        public string T_PDFImport_PdfFile  = "@PDF-Datei:";
        public string T_PDFImport_PdfInfo  = "@PDF-Info:";
        /// <summary>
        /// {0} is the total page count, shown after the page field as 'von N'.
        /// </summary>
        public string T1_PDFImport_PdfInfo2  = "@von {0}";
        public string T_PDFImport_PdfPageNum  = "@Seite:";
        public string T_PDFImport_PdfZoom  = "@Zoom:";
        /// <summary>
        /// 282 and 283 are the two marking modes: a table area, or text rows.
        /// </summary>
        public string T_PDFImport_TableMode  = "@Tabelle markieren";
        public string T_PDFImport_TextRowMode  = "@Textzeilen markieren";
        public string T_PDFImport_PreviewTable  = "@Werte:";
        public string T_PDFImport_CheckMultiLine  = "@Zeilenumbrüche";
        public string T_PDFImport_CheckHoldMarkers  = "@Markierungen halten";
        public string T_PDFImport_ButtonCopy  = "@Werte kopieren";
        /// <summary>
        /// Two sentences split by \r\n: first load a PDF and choose a page, then draw a rectangle
        /// with the mouse to mark an area.
        /// </summary>
        public string T_PDFImport_StartupHelp  = "@Bitte laden Sie eine PDF-Datei und wählen dann die gewünschte Seite.\r\nMarkieren Sie anschließend einen Bereich auf der Seite, indem Sie mit dem Mauszeiger ein Rechteck zeichnen.";
        /// <summary>
        /// Each takes two counts. 289 gives columns then rows for table mode, and 290 gives
        /// characters then lines for text-row mode, matching the modes at 282 and 283.
        /// </summary>
        public string T2_PDFImport_PreviewInfoTable  = "@[{0}] Spalte(n), [{1}] Zeile(n)";
        public string T2_PDFImport_PreviewInfoText  = "@[{0}] Zeichen, [{1}] Zeile(n)";
        /// <summary>
        /// Resource table editor texts run to 313. The clipboard entries 305 to 309 name five ways
        /// to apply pasted data: overwrite, insert as rows, append below, append to the right, and
        /// fill the selected cells.
        /// </summary>
        public string T_ResTableEditor_Header  = "@Ressourcen-Tabellen Editor";
        public string T_ResTableEditor_TabItemTable  = "@Tabelle";
        public string T_ResTableEditor_TabItemComment  = "@Kommentar";
        public string T_ResTableEditor_CheckHeader  = "@Enthält Spaltennamen";
        public string T_ResTableEditor_CheckCulture  = "@Sprachkultur";
        public string T_ResTableEditor_ContextAddCol  = "@Spalte anhängen (leer)";
        public string T_ResTableEditor_ContextInsertNewCol  = "@Spalte einfügen (leer)";
        public string T_ResTableEditor_ContextDelCol  = "@Spalte(n) löschen";
        public string T_ResTableEditor_ContextDelRow  = "@Zeile(n) löschen";
        public string T_ResTableEditor_ContextInsertNewRow  = "@Zeile einfügen (leer)";
        public string T_ResTableEditor_ContextClearTable  = "@Tabelle leeren (alle Zeilen und Spalten entfernen)";
        public string T_ResTableEditor_ContextClearComment  = "@Textfeld für Kommentar leeren";
        public string T_ResTableEditor_ContextClipboardPaste  = "@Einfügen";
        public string T_ResTableEditor_ContextClipboardCopy  = "@Kopieren";
        public string T_ResTableEditor_ContextClipboardInsertOverwrite  = "@Überschreiben";
        public string T_ResTableEditor_ContextClipboardInsert  = "@Als Zeilen einfügen";
        public string T_ResTableEditor_ContextClipboardAppendEnd  = "@Unten anhängen";
        public string T_ResTableEditor_ContextClipboardAppendRight  = "@Rechts anhängen";
        public string T_ResTableEditor_ContextClipboardFill  = "@Füllen (markierte Zellen)";
        /// <summary>
        /// The snapshot text here and the undo texts at 311 and 312 belong together: one saves the
        /// current table state as the last work step, and the others undo one step or all of them.
        /// </summary>
        public string T_ResTableEditor_ContextSnapshot  = "@Aktuellen Tabellen-Status als 'letzten Arbeitsschritt' speichern";
        public string T_ResTableEditor_ContextUndo  = "@Rückgängig";
        public string T_ResTableEditor_ContextUndoAll  = "@Alles rückgängig";
        public string T_ResTableEditor_ClearSelectedCells  = "@Zelleninhalte löschen (Auswahl)";
        public string T_Finish  = "@Fertig";
        public string T_ChangeIcon_  = "@Symbol ändern...";
        public string T_Assume  = "@Übernehmen";
        /// <summary>
        /// Base labels with variants: 317 is 'Neu', 318 the inflected 'Neue', and 319 the ellipsis
        /// form. Fields whose name ends in an underscore, such as 319, 321, 324, 343 and 344, hold
        /// texts that end in '...'.
        /// </summary>
        public string T_New  = "@Neu";
        public string T_New2  = "@Neue";
        public string T_New_  = "@Neu...";
        public string T_Load  = "@Laden";
        public string T_Open_  = "@Öffnen...";
        public string T_Close  = "@Schließen";
        public string T_Save  = "@Speichern";
        public string T_SaveAs_  = "@Speichern unter...";
        /// <summary>
        /// Project parameter order dialog. 326 is two paragraphs split by \r\n\r\n: it explains
        /// drag-and-drop reordering and says the new order is applied when the dialog is closed.
        /// </summary>
        public string T_ProjectParameterOrderTitle  = "@Projekt-Parameter: Reihenfolge ändern";
        public string T_ProjectParameterOrderInfo  = "@Die Reihenfolge der Projekt-Parameter kann in der Liste durch Verschieben (Drag/Drop) der Elemente geändert werden.\r\n\r\nDie neue Reihenfolge wird nach dem Schließen (Speichern) des Dialogs für das Projekt übernommen.";
        /// <summary>
        /// Column headers of the parameter order list: name, index, type and description.
        /// </summary>
        public string T_ProjectParameterOrderColName  = "@Parametername";
        public string T_ProjectParameterOrderColIdx  = "@IDX";
        public string T_ProjectParameterOrderColType  = "@Typ";
        public string T_ProjectParameterOrderColDesc  = "@Beschreibung";
        /// <summary>
        /// Export-for-version texts: 331 is the menu entry, 333 the dialog title, and 335/336 the
        /// current and target version labels. 332 and 334 are separate entries placed between them.
        /// </summary>
        public string T_ExportForVersion  = "@Export (Version)...";
        public string T_ExportBatchFile  = "@Start-Datei erzeugen...";
        public string T_ExportForVersionTitle  = "@Projekt Export (Version)";
        public string T_ImportTableFromPdf  = "@Daten aus PDF-Datei kopieren";
        public string T_ExportForVersionCurrent  = "@Aktuelle Programmversion:";
        public string T_ExportForVersionTarget  = "@Zielversion (Export):";
        public string T_Settings  = "@Einstellungen";
        public string T_Copy  = "@Kopieren";
        public string T_Change  = "@Ändern";
        public string T_AutomaticWordWrap  = "@Automatischer Zeilenumbruch";
        public string T_Create  = "@Erstellen";
        public string T_Paste  = "@Einfügen";
        public string T_Import_  = "@Importieren...";
        public string T_Export_  = "@Exportieren...";
        public string T_Find  = "@Suchen";
        public string T_SearchFor  = "@Suchen nach";
        public string T_File  = "@Datei";
        public string T_FileSize  = "@Größe";
        public string T_File_  = "@Datei...";
        public string T_RenameElement  = "@Element umbenennen";
        public string T_EditNoteElement  = "@Notiz bearbeiten";
        public string T_DeleteNoteElement  = "@Notiz löschen";
        public string T_Category  = "@Kategorie:";
        public string T_CopyToExcel  = "@Nach Excel kopieren";
        public string T_RefreshTemplates  = "@Vorlagen aktualisieren";
        public string T_RefreshView  = "@Ansicht aktualisieren";
        public string T_UpdateTemplate  = "Update herunterladen";
        public string T_CopyElement  = "@Element kopieren";
        public string T_InsertAppFromFile_  = "@Baustein Template-Datei laden...";
        public string T_InsertApp  = "@App einfügen";
        public string T_Delete  = "@Löschen";
        public string T_Clear  = "@Leeren";
        public string T_Project  = "@Projekt";
        public string T_Project_  = "@Projekt...";
        public string T_Parameter  = "@Parameter";
        public string T_Drilldown  = "@Datensätze anzeigen";
        public string T_Extras  = "@Extras";
        public string T_Value  = "@Wert";
        public string T_Values  = "@Werte";
        public string T_Scripts  = "@Skripte";
        public string T_Script  = "@Skript";
        public string T_Diagram  = "@Diagramm";
        public string T_Source  = "@Quelle";
        /// <summary>
        /// Symbol and description extraction. 375 and 376 apply to the app store, and 377/378
        /// choose between the selected app and all apps.
        /// </summary>
        public string T_ExtractSymbol  = "@Symbol extrahieren...";
        public string T_ExtractSymbolsAppStore  = "@App-Symbole extrahieren...";
        public string T_ExtractDescriptionsAppStore  = "@App-Beschreibungen extrahieren...";
        public string T_ExtractSymbolsAppStoreSelected  = "@Nur für ausgewählte App...";
        public string T_ExtractSymbolsAppStoreAll  = "@Für alle Apps...";
        /// <summary>
        /// An app's description as JSON, with entries to show it or save it to a file.
        /// </summary>
        public string T_DevAppDescriptionJson  = "@Baustein Beschreibung (JSON)";
        public string T_DevAppDescriptionShow  = "@Anzeigen...";
        public string T_DevAppDescriptionSaveToFile  = "@In Datei speichern...";
        /// <summary>
        /// Source bundle export: a menu label, a task title, and 384 for starting from a TXT list
        /// of GlobalIDs, whose file dialog filter is 386.
        /// </summary>
        public string T_ExportAppSourceBundle  = "@Quellpaket für KI-Dokumentation";
        public string T_ExportAppSourceBundleTaskTitle  = "@Quellpakete exportieren";
        public string T_ExportAppSourceBundleFromList  = "@Aus GlobalID-Liste (TXT)...";
        public string T_ReloadMcpDocs  = "@MCP-Dokumentation neu einlesen";
        /// <summary>
        /// A .NET file dialog filter in description|pattern form with two pairs: 'GlobalID-Liste
        /// (*.txt)' with *.txt, and 'Alle Dateien (*.*)' with *.*. If passed as it is stored, the
        /// leading @ becomes part of the first description.
        /// </summary>
        public string T_GlobalIdListFileFilter  = "@GlobalID-Liste (*.txt)|*.txt|Alle Dateien (*.*)|*.*";
        /// <summary>
        /// The sizes in parentheses give the symbol size each save entry is for: 32x32 at 387 and
        /// 16x16 at 388.
        /// </summary>
        public string T_SaveSymbol32  = "@Symbol (32x32) Speichern unter...";
        public string T_SaveSymbol16  = "@Symbol (16x16) Speichern unter...";
        public string T_Properties  = "@Eigenschaften";
        public string T_Result  = "@Ergebnis";
        public string T_Results  = "@Ergebnisse";
        public string T_Templates  = "@Vorlagen";
        public string T_Tree  = "@Baum";
        public string T_ProjectTree  = "@Projektbaum";
        public string T_Name  = "@Name";
        public string T_StatValue  = "@Statistikwert";
        public string T_TotalValues  = "@Gesamt-Statistikwerte";
        public string T_ColumnNameLayout  = "@Spalten-Name (Layout)";
        public string T_Type  = "@Typ";
        public string T_DataType  = "@Datentyp";
        public string T_Path  = "@Pfad";
        public string T_State  = "@Status";
        public string T_ResultState  = "@Ergebnis Status";
        public string T_Rejected  = "@Abgelehnt";
        public string T_Reason  = "@Begründung";
        public string T_Badges  = "@Verweise";
        public string T_Dependency  = "@Abhängigkeit";
        public string T_User  = "@Benutzer";
        public string T_Description  = "@Beschreibung";
        /// <summary>
        /// Prompts of the layout mapping dialog run to 421: choose a layout, map each layout column
        /// name to a table column, and filter or pick the candidates by suffix.
        /// </summary>
        public string T_PleaseSelectTableLayout  = "@Bitte wählen Sie ein Tabellen-Layout:";
        public string T_PleaseAssignTableColumnToLayoutColumn  = "@Bitte ordnen Sie jedem Spaltennamen im Layout jeweils eine Spalte aus der Tabelle zu.";
        public string T_AssignTableColumnSuffix  = "@Alle Spalten-Kandidaten mit folgendem Suffix wählen:";
        public string T_CheckboxTableLayoutFilter  = "@Nur Spalten-Namen anzeigen mit Suffix:";
        /// <summary>
        /// 414 labels the option to replace the whole layout. 415 is its tooltip, three paragraphs
        /// split by \r\n, saying the layout is reset before the mapping is applied, so the result
        /// is an entirely new layout.
        /// </summary>
        public string T_CheckboxMergeTableLayouts  = "@Vorhandenes Layout komplett ersetzen";
        public string T_CheckboxMergeTableLayoutsToolTip  = "@Wenn Sie diese Checkbox setzen, dann wird das Tabellen-Layout zurückgesetzt,\r\nbevor das Mapping übernommen wird.\r\n\r\nDas Resultat ist ein komplett neues Tabellen-Layout.";
        public string T_ColumnMatchCandidatesTable  = "@Spalten-Kandidaten (Tabelle)";
        public string T_ColumnMatchCandidatesCount  = "@Anzahl Kandidaten";
        public string T_ColumnActive  = "@Aktiv";
        public string T_ColumnMappingToggleActive  = "@Aktiv-Status für alle sichtbaren Spalten";
        public string T_ColumnLayoutInfo  = "@Layout Info";
        public string T_ColumnLayoutType  = "@Spalten-Typ";
        /// <summary>
        /// 422 and 608 hold the same text in separate fields.
        /// </summary>
        public string T_RecordCounters  = "@Datensätze";
        public string T_General  = "@Allgemein";
        public string T_Directories  = "@Verzeichnisse";
        public string T_Directory  = "@Verzeichnis";
        public string T_Insert  = "@Einfügen";
        /// <summary>
        /// Code snippet help viewer texts run to 433: the header, the example label, the copy
        /// button, and back/next paging.
        /// </summary>
        public string T_ShowCodeSnippets  = "@Hilfe anzeigen...";
        public string T_ShowCodeSnippetsHeader  = "@Hilfe für Funktion:";
        public string T_ShowCodeSnippetsLabelHeader  = "@Beispiel-Skript/Hilfe:";
        public string T_ShowCodeSnippetsButtonCopy  = "@In Zwischenablage kopieren";
        public string T_ShowCodeSnippetsButtonPrev  = "@Zurück";
        public string T_ShowCodeSnippetsButtonNext  = "@Weiter";
        public string T_ShowCodeSnippetsLabelPrevNext  = "@Umblättern:";
        public string T_Install  = "@Installieren";
        public string T_Installed  = "@Installiert";
        /// <summary>
        /// Language column actions: add, remove, clear, and copy content from the [DEV] column.
        /// </summary>
        public string T_AddLanguage  = "@Sprache hinzufügen";
        public string T_DeleteLanguage  = "@Sprache entfernen";
        public string T_ClearColumn  = "@Spalte leeren";
        public string T_CopyContentFromDEV  = "@Inhalte übernehmen von [DEV]";
        public string T_Default  = "@Standard";
        public string T_Move  = "@Verschieben";
        public string T_LoadColumnStatistics  = "@Spaltenstatistik laden";
        public string T_Text  = "@Text";
        public string T_Chart  = "@Diagramm";
        public string T_Edit  = "@Bearbeiten";
        public string T_LicenseInfos  = "@Lizenzinformationen";
        public string T_Error  = "@Fehler";
        public string T_SortMode  = "@Sortierung";
        /// <summary>
        /// Each sort direction has three forms: a full menu text (449, 452), a short word (450,
        /// 453) and a compact display tag (451 'AUF', 454 'AB').
        /// </summary>
        public string T_SortAsc  = "@Aufsteigend sortieren";
        public string T_SortAsc_Short  = "@Aufsteigend";
        public string T_SortAsc_ShortDisplay  = "@AUF";
        public string T_SortDesc  = "@Absteigend sortieren";
        public string T_SortDesc_Short  = "@Absteigend";
        public string T_SortDesc_ShortDisplay  = "@AB";
        /// <summary>
        /// 457 and 485 share the text 'Abbrechen', and 456 and 506 share 'Ausführen', each in
        /// separate fields.
        /// </summary>
        public string T_OK  = "@OK";
        public string T_Run  = "@Ausführen";
        public string T_Abort  = "@Abbrechen";
        public string T_Line  = "@Zeile";
        public string T_LineNumber  = "@Zeilennummer";
        public string T_License  = "@Lizenz";
        public string T_LicenseFiles  = "@Lizenzdateien";
        public string T_LicenseKey  = "@Lizenzschlüssel";
        public string T_VendorKey  = "@Herstellerschlüssel";
        public string T_Sum  = "@Summe";
        public string T_Avg  = "@Avg.";
        public string T_Count  = "@Anz.";
        public string T_TimeSpan  = "@Dauer";
        public string T_Start  = "@Start";
        public string T_End  = "@Ende";
        public string T_ColumnName  = "@Spaltenname";
        public string T_FormatString  = "@Format";
        public string T_FileFormat  = "@Dateiformat";
        public string T_Standard  = "@Standard";
        public string T_AdvancedOptions  = "@Erweiterte Optionen";
        public string T_All  = "@Alle";
        public string T_SelectedOnly  = "@Nur ausgewählte";
        public string T_None  = "@Keine";
        public string T_Group  = "@Gruppe";
        /// <summary>
        /// 479 and 480 label the password and its repetition, with the second abbreviated to keep
        /// the label short.
        /// </summary>
        public string T_Password  = "@Kennwort";
        public string T_PasswordRepeat  = "@Kennwort wiederh.";
        public string T_Property  = "@Eigenschaft";
        public string T_Table  = "@Tabelle";
        public string T_Yes  = "@Ja";
        public string T_No  = "@Nein";
        public string T_Cancel  = "@Abbrechen";
        public string T_Filter  = "@Filter";
        public string T_Filter_  = "@Filter...";
        public string T_ID  = "@ID";
        public string T_Keywords  = "@Schlagworte";
        public string T_KeywordsImportClipboard  = "@Schlagworte aus Zwischenablage importieren";
        public string T_KeywordsCopyClipboard  = "@Schlagworte in Zwischenablage kopieren";
        public string T_KeywordsClear  = "@Schlagworte leeren";
        public string T_SignatureCopyClipboard  = "@Signatur in Zwischenablage kopieren";
        public string T_LicenseBinding  = "@Lizenzbindung";
        public string T_Version  = "@Version";
        public string T_VersionDescription  = "@Versionsbeschreibung";
        public string T_Icon  = "@Icons";
        public string T_Template  = "@Vorlage";
        public string T_Archive  = "@Archivierung";
        public string T_CreateArchive_  = "@Archiv erstellen...";
        public string T_Localization  = "@Lokalisierung";
        public string T_LocalizationEdit_  = "@Lokalisierung bearbeiten...";
        public string T_LocalizationExport_  = "@Lokalisierung exportieren...";
        public string T_LocalizationImport_  = "@Lokalisierung importieren...";
        public string T_LocalizationReset  = "@Lokalisierung zurücksetzen";
        /// <summary>
        /// Execute, test and search entries for a branch or the whole project. 509, 511 and 512
        /// repeat the texts of 234, 236 and 237 as separate fields.
        /// </summary>
        public string T_Execute  = "@Ausführen";
        public string T_ExecuteBranch  = "@Zweig ausführen";
        public string T_TestBranch  = "@Zweig testen (Baustein-Skripte)";
        public string T_TestProject  = "@Projektbaum testen (Baustein-Skripte)";
        public string T_SearchBranch  = "@Zweig durchsuchen (Baustein-Skripte)";
        public string T_SearchProject  = "@Projektbaum durchsuchen (Baustein-Skripte)";
        public string T_SearchAppStore  = "@App-Store durchsuchen (Alle Baustein-Skripte)";
        public string T_ParameterEdit  = "@Parameter bearbeiten...";
        public string T_AssignParameters  = "@Parameter zuordnen...";
        public string T_ProjectParametersOrder  = "@Projekt-Parameter Reihenfolge ändern...";
        /// <summary>
        /// 517 to 519 capture the project state and restore it.
        /// </summary>
        public string T_PasteElement  = "@Element einfügen";
        public string T_ProjectState  = "@Projektstand";
        public string T_SnapshotCapture  = "@Stand festhalten";
        public string T_SnapshotRestore_  = "@Stand wiederherstellen...";
        public string T_Color  = "@Farbe";
        public string T_Colors_  = "@Farben...";
        public string T_Colors  = "@Farben";
        public string T_ParameterName  = "@Parametername";
        public string T_Parameters  = "@Parameter";
        public string T_AddParameter  = "@Parameter hinzufügen";
        public string T_RemoveParameter  = "@Parameter entfernen";
        public string T_Reference  = "@Referenz";
        public string T_References  = "@Referenzen";
        /// <summary>
        /// This text has no {0}. The app name belongs where the literal token #appName# stands,
        /// which composite formatting leaves untouched, so the token has to be replaced as text.
        /// </summary>
        public string T_AppUnavailable  = "@Benötigter Ziel-Baustein #appName# nicht verfügbar";
        public string T_ColumnMapping  = "@Spaltenmapping";
        public string T_ColumnsOfTable  = "@Spalten der Tabelle";
        public string T_SelectedColumns  = "@Ausgewählte Spalten";
        public string T_Groups  = "@Gruppen";
        public string T_EditIcon  = "@Symbol ändern...";
        /// <summary>
        /// Type names: yes/no, number, whole number, decimal number, table reference, file path and
        /// date.
        /// </summary>
        public string T_Boolean  = "@Ja / Nein";
        public string T_Number  = "@Zahl";
        public string T_WholeNumber  = "@Ganzzahl";
        public string T_RealNumber  = "@Kommazahl";
        public string T_TableReference  = "@Tabellenreferenz";
        public string T_FileReference  = "@Dateipfad";
        public string T_Date  = "@Datum";
        public string T_ChangeDate  = "@Änderungsdatum";
        public string T_TableLayout  = "@Tabellen-Layout";
        public string T_TableTemplateVisual  = "@Tabellen-Template";
        /// <summary>
        /// Layout inheritance: 545 passes the layout on to the following app and 546 pulls a
        /// compatible one from the preceding app. 547/548 choose whether a pulled layout replaces
        /// the local one or is inserted into it.
        /// </summary>
        public string T_InheritTableLayoutChild  = "@Layout an Nachfolge-Baustein weitergeben";
        public string T_PullParentTableLayout  = "@Kompatibles Layout von Vorgänger-Baustein ziehen";
        public string T_PullParentTableLayoutReplaceLocal  = "@Layout komplett ersetzen";
        public string T_PullParentTableLayoutInsert  = "@Layout einfügen";
        public string T_ChartLayout  = "@Diagramm-Layout";
        public string T_Object  = "@Objekt";
        public string T_ColumnLayouts  = "@Spaltenlayouts";
        public string T_ColumnDataFormat  = "@Spaltenformat";
        public string T_TableDisplayName  = "@Anzeigename der Tabelle";
        public string T_RemoveAssignment  = "@Zuordnung entfernen";
        public string T_DisplayName  = "@Anzeigename";
        public string T_FilterCriterium  = "@Filterkriterium";
        public string T_CompareValue  = "@Vergleichswert";
        /// <summary>
        /// Filter operator names run to 583, mostly in positive and negated pairs: equals,
        /// contains, starts with, ends with, length equal, null, is a number and is a date, each
        /// with its negation.
        /// </summary>
        public string T_Equals  = "@gleich";
        public string T_NotEquals  = "@nicht gleich";
        public string T_Contains  = "@enthält";
        public string T_ContainsNot  = "@enthält nicht";
        public string T_StartsWith  = "@beginnt mit";
        public string T_NotStartsWith  = "@beginnt nicht mit";
        public string T_EndsWith  = "@endet auf";
        public string T_NotEndsWith  = "@endet nicht auf";
        public string T_LengthEquals  = "@Länge gleich";
        public string T_LengthNotEquals  = "Länge nicht gleich";
        /// <summary>
        /// 568 and 569 compare text length, and 570 to 575 test for null, numbers and dates.
        /// </summary>
        public string T_LongerThan  = "@länger als";
        public string T_ShorterThan  = "@kürzer als";
        public string T_Null  = "@NULL";
        public string T_NotNull  = "@nicht NULL";
        public string T_IsNumeric  = "@ist eine Zahl";
        public string T_IsNotNumeric  = "@ist keine Zahl";
        public string T_IsDate  = "@ist ein Datum";
        public string T_IsNotDate  = "@ist kein Datum";
        /// <summary>
        /// Two sets of range words. 576 to 579 include 'dem' and read as phrases placed before a
        /// date, while 580 to 583 are the bare words.
        /// </summary>
        public string T_BeforeDate  = "@vor dem";
        public string T_UpToDate  = "@bis zum";
        public string T_AfterDate  = "@nach dem";
        public string T_FromDate  = "@ab dem";
        public string T_Before  = "@vor";
        public string T_UpTo  = "@bis";
        public string T_After  = "@nach";
        public string T_From  = "@ab";
        /// <summary>
        /// Aggregate function names run to 606. 598/599 and 600/601 separate population from sample
        /// variance and standard deviation. 602/603 and 604/605 give two wordings for the shortest
        /// and longest text length.
        /// </summary>
        public string T_AggregateFunction  = "@Aggregatfunktion";
        public string T_NumYes  = "@Anzahl Ja";
        public string T_NumNo  = "@Anzahl Nein";
        public string T_Amount  = "@Anzahl";
        public string T_NumNull  = "@Anzahl NULL";
        public string T_NumNotNull  = "@Anzahl nicht NULL";
        public string T_Earliest  = "@Am frühesten";
        public string T_Latest  = "@Am spätesten";
        public string T_LongestText  = "@längster Text";
        public string T_ShortestText  = "@kürzester Text";
        public string T_Maximum  = "@Maximum";
        public string T_Minimum  = "@Minimum";
        public string T_Average  = "@Durchschnitt";
        public string T_Median  = "@Median";
        public string T_Variance  = "@Varianz";
        public string T_VarianceSample  = "@Varianz (Stichprobe)";
        public string T_SD  = "@Standardabweichung";
        public string T_SDSample  = "@Standardabweichung (Stichprobe)";
        public string T_MaxTextLen  = "@größte Länge";
        public string T_MinTextLen  = "@kleinste Länge";
        public string T_ShortestTextLength  = "@Kürzester Text (Zeichen)";
        public string T_LongestTextLength  = "@Längster Text (Zeichen)";
        public string T_AvgTextLen  = "@Durchschnittslänge";
        public string T_Runtime  = "@Laufzeit";
        public string T_DataSets  = "@Datensätze";
        /// <summary>
        /// License information dialog texts run to 621. 611 is the word for a license without
        /// limit, used with the expiry label at 610.
        /// </summary>
        public string T_LicenseInfoDialogTitle  = "@Lizenzinformationen anzeigen";
        public string T_LicenseExpire  = "@Gültig bis";
        public string T_LicenseExpireNoLimit  = "@unbegrenzt";
        public string T_LicenseCustomer  = "@Kunde";
        /// <summary>
        /// 613 and 614 take one value each: the license file and the issue time.
        /// </summary>
        public string T1_LicenseInfoLicenseFile  = "@Lizenzdatei: {0}";
        public string T1_LicenseInfoCreatedAt  = "@Ausgestellt: {0}";
        public string T2_LicenseInfoLicenseKey  = "@Lizenz-Schlüssel [{0}]: {1}";
        public string T1_LicenseInfoLicenseKeyExpireNoLimit  = "@Lizenz-Schlüssel [{0}]: unbegrenzt";
        /// <summary>
        /// {0} is the binding index and {1} the binding value, in the same layout as 615.
        /// </summary>
        public string T2_LicenseInfoLicenseBinding  = "@Lizenz-Bindung [{0}]: {1}";
        /// <summary>
        /// {0} in brackets comes before the user name list. 619 starts with a space so it can
        /// follow the active user's name directly, giving 'name &lt;- aktiv'.
        /// </summary>
        public string T1_LicenseInfoUserNames  = "@Benutzernamen [{0}]:";
        public string T_LicenseInfoUserNameActiveSuffix  = "@ <- aktiv";
        /// <summary>
        /// The two license kind lines: a USB-bound license, and a training license without user
        /// binding.
        /// </summary>
        public string T_LicenseInfoTypeUsb  = "@Lizenzart: USB-Lizenz (an einen USB-Datenträger gebunden)";
        public string T_LicenseInfoTypeTraining  = "@Lizenzart: Schulungslizenz (ohne Benutzerbindung)";
        public string T_Application  = "@Programm";
        public string T_ShowDetails  = "@Details anzeigen...";
        public string T_Add  = "@Hinzufügen";
        public string T_AddMessage  = "@Message-ID hinzufügen";
        public string T_ReadIn  = "@einlesen";
        public string T_Developer  = "@Entwickler";
        public string T_TemplateExport_  = "@Vorlage exportieren...";
        public string T_TemplateImport_  = "@Vorlage importieren...";
        public string T_Mode  = "@Modus";
        public string T_ChangeMode  = "@Modus wechseln";
        public string T_MaintenanceModeOff  = "@Wartungsmodus beenden";
        public string T_Definition  = "@Definition";
        public string T_Columns  = "@Spalten";
        public string T_CultureName  = "@Sprachen Kürzel";
        /// <summary>
        /// Names of the four app kinds: analysis, import, export and switch. 847 to 850 give the
        /// category headings for the same kinds.
        /// </summary>
        public string T_CalculationApp  = "@Analyse Baustein";
        public string T_ImportApp  = "@Import Baustein";
        public string T_ExportApp  = "@Export Baustein";
        public string T_SwitchApp  = "@Schalter Baustein";
        public string T_Time  = "@Uhrzeit";
        /// <summary>
        /// Begins with a space and has no ellipsis, so it fits the {0} of 645, which comes right
        /// after 'Suche' with no space. With an empty argument, 645 reads 'Suche...'.
        /// </summary>
        public string T1_SearchPatternPlaceholder  = "@ nach '{0}'";
        public string T_Search  = "@Suche";
        public string T_SearchAllColumns  = "@Alle Spalten...";
        public string T_SearchSelectedColumns  = "@Ausgewählte Spalten...";
        public string T1_SearchPattern  = "@Suche{0}...";
        /// <summary>
        /// {2}, the column count, appears first, then {0} the criterion and {1} the quoted pattern.
        /// 647 is the all-columns form with only {0} and {1}, so the first two arguments are the
        /// same for both.
        /// </summary>
        public string T3_SearchResult_v2  = "@Suche ({2} Spalte(n)): {0} '{1}'";
        public string T2_SearchResult_AllCols  = "@Suche (alle Spalten): {0} '{1}'";
        public string T_Search_  = "@Suchen...";
        /// <summary>
        /// {0} is the number of hits.
        /// </summary>
        public string T1_SearchAllGenericUpdatePattern  = "@Treffer: {0}";
        public string T_Refresh  = "@Aktualisieren";
        public string T_FunctionCall  = "@Funktionsaufruf";
        public string T_DotNet_  = "@.Net...";
        public string T_DotNetModuleName  = "@.Net Modulname";
        public string T_EditLayout  = "@Layout bearbeiten";
        public string T_NumberFormat  = "@Zahlenformat";
        public string T_NumberFormats  = "@Zahlenformate";
        public string T_DateFormats  = "@Datumsformate";
        public string T_Other  = "@Sonstige";
        public string T_More  = "@Weitere";
        /// <summary>
        /// Expand and collapse labels for optional parameters: 660 and 662 are words, and 661 and
        /// 663 are single arrowhead glyphs pointing down and up.
        /// </summary>
        public string T_MoreOptionalParameters  = "@mehr";
        public string T_MoreOptionalParametersArrow  = "@˅";
        public string T_LessOptionalParameters  = "@weniger";
        public string T_LessOptionalParametersArrow  = "@˄";
        public string T_MoreOptions_  = "@Weitere Einstellungen...";
        public string T_LoadPreview  = "@Vorschau laden";
        /// <summary>
        /// Toggles for editing and for hiding or showing a column. 667 is the combined form and
        /// 668/669 the separate ones.
        /// </summary>
        public string T_ActivateEdit  = "@Bearbeitung de/aktivieren";
        public string T_HideUnhideColumn  = "@Spalte aus/einblenden";
        public string T_HideColumn  = "@Spalte ausblenden";
        public string T_UnhideColumn  = "@Spalte einblenden";
        public string T_Layout  = "@Layout";
        /// <summary>
        /// Chart series type names run to 702. The parenthesised qualifiers mark rounded
        /// (abgerundet), stacked (gestapelt), stepped (gestuft) and proportional (anteilig)
        /// variants.
        /// </summary>
        public string T_PieSeries  = "@Kuchen";
        public string T_DonutSeries  = "@Donut";
        public string T_NestedDonutSeries  = "@Donut (gestapelt)";
        public string T_FunnelSeries  = "@Trichter";
        public string T_LineSeries  = "@Linie";
        public string T_AreaSeries  = "@Fläche";
        public string T_StackedAreaSeries  = "@Fläche (gestapelt)";
        public string T_FullStackedAreaSeries  = "@Fläche (gerade, gestapelt, anteilig)";
        public string T_FullStackedSplineAreaSeries  = "@Fläche (abgerundet, gestapelt, anteilig)";
        public string T_SplineAreaSeries  = "@Fläche (abgerundet)";
        public string T_StackedSplineAreaSeries  = "@Fläche (abgerundet, gestapelt)";
        public string T_StepAreaSeries  = "@Fläche (gestuft)";
        public string T_SideBySideBarSeries  = "@Balken (nebeneinander)";
        public string T_SideBySideStackedBarSeries  = "@Balken (nebeneinander, gestapelt)";
        public string T_SideBySideFullStackedBarSeries  = "@Balken (nebeneinander, gestapelt, anteilig)";
        public string T_FullStackedBarSeries  = "@Balken (gestapelt, anteilig)";
        public string T_SplineSeries  = "@Kurve";
        public string T_StackedLineSeries  = "@Linie (gestapelt)";
        public string T_FullStackedLineSeries  = "@Linie (gestapelt, anteilig)";
        public string T_StepLineSeries  = "@Linie (gestuft)";
        public string T_ScatterLineSeries  = "@Scatter Line";
        public string T_PointSeries  = "@Punkt";
        public string T_StackedStepAreaSeries  = "@Fläche (gestuft, gestapelt)";
        public string T_FullStackedStepAreaSeries  = "@Fläche (gestuft, gestapelt, anteilig)";
        public string T_WaterfallSeries  = "@Wasserfall";
        public string T_OverlappedRangeBar  = "@Bereich (überlappend)";
        public string T_RangeArea  = "@Fläche (Bereich)";
        public string T_SideBySideRangeBar  = "@Bereich (nebeneinander)";
        public string T_Bubble  = "@Bubble";
        public string T_CandleStick  = "@Finanzen (Kerze)";
        public string T_Stock  = "@Finanzen (Kurs)";
        public string T_Boxplot  = "@Boxplot";
        /// <summary>
        /// The four diagram kinds: without axes for a single series or several, and XY with
        /// absolute or proportional values.
        /// </summary>
        public string T_NoAxisSingleSeriesDiagram2D  = "@Achsenloses Diagramm (einzelne Serie)";
        public string T_NoAxisMultiSeriesDiagram2D  = "@Achsenloses Diagramm (mehrere Serien)";
        public string T_XYDiagramAbsolute2D  = "@XY-Diagramm (absolut)";
        public string T_XYDiagramRelative2D  = "@XY-Diagramm (anteilig)";
        /// <summary>
        /// Series and chart property labels. 709/710 name the opening and closing prices.
        /// </summary>
        public string T_SeriesName  = "@Serienname";
        public string T_BubbleSize  = "@Blasengröße";
        public string T_OpeningPrice  = "@Öffnungskurs";
        public string T_ClosingPrice  = "@Schlusskurs";
        public string T_DataSeries  = "@Datenserie";
        public string T_DataSeriesPlural  = "@Datenserien";
        public string T_SeriesColor  = "@Serienfarbe";
        public string T_ShowInLegend  = "@In Legende anzeigen";
        public string T_ChartTitle  = "@Diagrammtitel";
        public string T_XAxisTitle  = "@X-Achsentitel";
        public string T_YAxisTitle  = "@Y-Achsentitel";
        public string T_ChartType  = "@Diagrammtyp";
        public string T_ShowLegend  = "@Legende anzeigen";
        public string T_Legend  = "@Legende";
        public string T_LegendTitle  = "@Legendentitel";
        public string T_LabelColumn  = "@Beschriftungsspalte";
        public string T_AddSeries  = "@Datenserie hinzufügen";
        /// <summary>
        /// Series kinds by number of values per point: one, two and four.
        /// </summary>
        public string T_SingleValueDataSeries  = "@Einwert-Serie";
        public string T_DoubleValueDataSeries  = "@Zweiwert-Serie";
        public string T_FourValueDataSeries  = "@Vierwert-Serie";
        public string T_DefaultSeriesType  = "@Standard Serientypen";
        public string T_Info  = "@Information";
        public string T_Warning  = "@Warnung";
        public string T_Question  = "@Frage";
        public string T_PreviewLimit  = "@Vorschaulimit";
        /// <summary>
        /// Tooltip saying that when the preview limit is off, every data point is loaded without
        /// restriction.
        /// </summary>
        public string T_PreviewLimitEnabledTooltip  = "@Vorschaulimit aktivieren. Wenn deaktiviert, werden alle Datenpunkte geladen (ohne Begrenzung).";
        /// <summary>
        /// {0} is the number of overridden column layouts.
        /// </summary>
        public string T1_TableLayoutDetails  = "@Überschriebene Spaltenlayouts: {0}";
        public string T_AddScript  = "@Script hinzufügen";
        public string T_RemoveScript  = "@Script entfernen";
        /// <summary>
        /// 736 and 737 take the script name {0} in quotes. One copies the source as text and the
        /// other the script as an object, which is what 738 pastes back.
        /// </summary>
        public string T1_CopyScriptToClipboard  = "@Quellcode von Script '{0}' in Zwischenablage kopieren (Text)";
        public string T1_CopyScriptObjectToClipboard  = "@Script '{0}' in Zwischenablage kopieren (Objekt)";
        public string T_PasteScriptObjectFromClipboard  = "@Script aus Zwischenablage einfügen (Objekt)";
        /// <summary>
        /// 739 and 740 take the script name {0} in quotes, for showing the source and saving the
        /// script file. 742 is the form without a name.
        /// </summary>
        public string T1_LoadScriptToViewer  = "@Quellcode von Script '{0}' anzeigen...";
        public string T1_SaveAppScriptToFile  = "@Script-Datei speichern für '{0}'...";
        public string T_SaveAllScriptFiles  = "@Alle Script-Dateien speichern...";
        public string T_LoadScriptToViewer  = "@Quellcode anzeigen...";
        public string T_Note  = "@Notiz";
        public string T_PointLabels  = "@Datenpunkte beschriften";
        /// <summary>
        /// {0} is a point count already in thousands, since the text adds 'k' after it, so 12 shows
        /// '~12k Pkt.'. The leading space lets it follow a series name directly.
        /// </summary>
        public string T1_ChartSeriesReducedPointsSuffix  = "@ (~{0}k Pkt.)";
        /// <summary>
        /// Takes the approximate total {0}. 747 has no placeholder despite its T1_ prefix and gives
        /// the same statement without a count.
        /// </summary>
        public string T1_ChartAnnotationReducedPoints  = "@Darstellung: Punkte reduziert (~{0} gesamt)";
        public string T1_ChartAnnotationReducedPointsMulti  = "@Darstellung: Punkte reduziert";
        /// <summary>
        /// Two paragraphs split by \r\n, with no placeholder despite the T1_ prefix. It says that
        /// pie or funnel series cannot be combined with line, bar or point series.
        /// </summary>
        public string T1_ChartErrorSeriesTypeMixForbidden  = "@Dieses Diagramm enthält Serien-Typen, die nicht kombiniert werden können (z. B. Kreis- oder Trichterdiagramme zusammen mit Linien-, Balken- oder Punkt-Diagrammen).\r\nBitte verwenden Sie in einem Diagramm nur gleiche Typen.";
        /// <summary>
        /// {0} is the largest number of data points allowed for pie and funnel charts. The second
        /// line says this limit can be changed in the user settings.
        /// </summary>
        public string T1_ChartErrorPieThresholdExceeded  = "@Für Kreis- und Trichterdiagramme sind maximal {0} Datenpunkte erlaubt - bei mehr Segmenten ist das Diagramm kaum noch lesbar.\r\nDie Grenze kann in den Benutzereinstellungen angepasst werden.";
        /// <summary>
        /// Validation messages: no chart type chosen, no series type for one or more series, and
        /// stacked types that must be the same for every series.
        /// </summary>
        public string T_ChartErrorNoChartTypeSelected  = "@Es wurde kein Diagrammtyp ausgewählt.";
        public string T_ChartErrorNoSeriesTypeSelected  = "@Für eine oder mehrere Datenserien ist kein Serientyp ausgewählt.";
        public string T_ChartErrorStackedSeriesMustBeSameType  = "@Bei gestapelten Diagrammtypen müssen alle Datenserien vom gleichen Serientyp sein.\r\nBitte verwenden Sie ausschließlich den gleichen gestapelten Serientyp für alle Serien.";
        /// <summary>
        /// Legend positions appear twice. 754 to 761 are menu texts with (außerhalb)/(innen)
        /// qualifiers, and 762 to 769 are short radio-button captions. The four corner captions put
        /// \r\n after the comma so they wrap onto two lines, while the four outside ones stay
        /// single words.
        /// </summary>
        public string T_LegendPosition  = "@Legende positionieren";
        public string T_LegendPositionTopOutside  = "@Oben (außerhalb)";
        public string T_LegendPositionBottomOutside  = "@Unten (außerhalb)";
        public string T_LegendPositionLeftOutside  = "@Links (außerhalb)";
        public string T_LegendPositionRightOutside  = "@Rechts (außerhalb)";
        public string T_LegendPositionLeftTop  = "@Links oben (innen)";
        public string T_LegendPositionLeftBottom  = "@Links unten (innen)";
        public string T_LegendPositionRightTop  = "@Rechts oben (innen)";
        public string T_LegendPositionRightBottom  = "@Rechts unten (innen)";
        public string T_LegendPositionTopOutsideRadioButton  = "@Oben";
        public string T_LegendPositionBottomOutsideRadioButton  = "@Unten";
        public string T_LegendPositionLeftOutsideRadioButton  = "@Links";
        public string T_LegendPositionRightOutsideRadioButton  = "@Rechts";
        public string T_LegendPositionLeftTopRadioButton  = "@Links,\r\noben";
        public string T_LegendPositionLeftBottomRadioButton  = "@Links,\r\nunten";
        public string T_LegendPositionRightTopRadioButton  = "@Rechts,\r\noben";
        public string T_LegendPositionRightBottomRadioButton  = "@Rechts,\r\nunten";
        /// <summary>
        /// Template update actions: one app, one app from a file, every app in the project, and
        /// every app in a branch. 939 and 940 repeat the branch wording in separate fields.
        /// </summary>
        public string T_ReplaceWithTemplate  = "@Baustein aktualisieren";
        public string T_ReplaceWithTemplatePackage  = "@Baustein aktualisieren (Datei laden)";
        public string T_ReplaceWithTemplateRoot  = "@Alle Bausteine im Projekt aktualisieren";
        public string T_ReplaceWithTemplateBranch  = "@Alle Bausteine im Zweig aktualisieren";
        public string T_EditScript_  = "@Skript bearbeiten...";
        public string T_EditScript  = "@Skript bearbeiten";
        public string T_EditReferences_  = "@Referenzen bearbeiten...";
        /// <summary>
        /// Resource pool menu texts run to 795. 781 and 782 share the text 'Aktualisieren' with
        /// 650, and 786 shares 'Löschen' with 361.
        /// </summary>
        public string T_BackupTable  = "@Tabelle speichern";
        public string T_NewDirectory  = "@Neuer Ordner";
        public string T_NewResourceFile  = "@Neue Ressourcen-Datei";
        public string T_ImportResourceFile  = "@Datei importieren...";
        public string T_RefreshResources  = "@Aktualisieren";
        public string T_RefreshBaseDirectory  = "@Aktualisieren";
        public string T_AddBaseDirectory  = "@Basis-Ordner hinzufügen";
        public string T_RemoveDirectory  = "@Basis-Ordner Verknüpfung entfernen";
        public string T_OpenDirectory  = "@Im File-Explorer anzeigen...";
        public string T_DeleteResource  = "@Löschen";
        public string T_ImportResource  = "@Verknüpfung ins Projekt einfügen";
        public string T_CreateDirectory  = "@Unterordner";
        public string T_OATableBackup  = "@OA Tabellen-Backup";
        public string T1_NewResourceTemplatePlaceholder_  = "@{0}-Datei...";
        public string T_NewResourceTemplateExcel_  = "@Excel-Datei...";
        public string T_NewResourceTemplateText_  = "@Text-Datei...";
        public string T_NewResourceTemplateCSV_  = "@CSV-Datei...";
        public string T_NewResourceTemplateOAx_  = "@OA-Tabelle...";
        public string T_NewResourceTemplateAllFiles_  = "@Alle Dateien...";
        /// <summary>
        /// Freezing and unfreezing an app.
        /// </summary>
        public string T_FreezeApp  = "@Baustein einfrieren";
        public string T_UnFreezeApp  = "@Baustein auftauen";
        public string T_Function  = "@Funktion";
        public string T_Variants  = "@Anzahl verschiedener Werte";
        /// <summary>
        /// 800/801 attach and detach a project parameter, and 802/803 a project result. 801 and 803
        /// share the same text.
        /// </summary>
        public string T_ProjectParameter  = "@Als Projekt Parameter verwenden";
        public string T_ProjectParameterRemove  = "@Von Projekt-Element lösen";
        public string T_ProjectResult  = "@An Projekt-Element anheften";
        public string T_ProjectResultRemove  = "@Von Projekt-Element lösen";
        public string T_ResultsAndProperties  = "@Ergebnisse / Eigenschaften";
        public string T_Reset  = "@Zurücksetzen";
        public string T_ResetCustomName  = "@Bezeichner zurücksetzen";
        public string T_GotoTreeNode  = "@Springe zu Baustein";
        /// <summary>
        /// Column and table layout actions run to 843. 835 to 839 are confirmation questions that
        /// take an entry count (835), a layout name (836) or a column name (837 to 839), with names
        /// in single quotes.
        /// </summary>
        public string T_ResetColumnLayout  = "@Spalten-Layout zurücksetzen";
        public string T_CopyColumnLayout  = "@Spalten-Layout kopieren";
        public string T_PasteTableLayoutMerge  = "@Tabellen-Layout einfügen (Verschmelzen)";
        public string T_PasteTableLayoutReplace  = "@Tabellen-Layout einfügen (Ersetzen)";
        public string T_PasteColumnLayout  = "@Spalten-Layout einfügen";
        public string T_DeleteColumnLayout  = "@Spalten-Layout entfernen";
        public string T_DeleteColumnPosition  = "@Spalten-Position zurücksetzen";
        public string T_DeleteColumnWidth  = "@Spalten-Breite zurücksetzen";
        public string T_SaveTableLayout  = "@Tabellen-Layout speichern";
        public string T_RemoveTableLayout  = "@Tabellen-Layout entfernen";
        public string T_RestoreTableLayout  = "@Tabellen-Layout zurücksetzen/entfernen";
        public string T_AddNewTableLayout  = "@Neues Tabellen-Layout hinzufügen";
        public string T_CopyTableLayout  = "@Tabellen-Layout kopieren";
        public string T_DuplicateTableLayout  = "@Tabellen-Layout duplizieren";
        public string T_ExportTableLayout  = "@Tabellen-Layout exportieren...";
        public string T_ImportTableLayout  = "@Tabellen-Layout importieren...";
        public string T_EditTableLayout  = "@Tabellen-Layout bearbeiten";
        public string T_LoadTableLayout  = "@Tabellen-Layout laden";
        public string T_TableLayoutColumnMapping  = "@Tabellen-Layout: Spaltenmapping";
        public string T_EditTableLayout2  = "@Tabellen-Layout editieren (Name/Beschreibung)...";
        public string T_EditTableLayoutName  = "@Layout-Name:";
        public string T_EditTableLayoutDesc  = "@Layout-Beschreibung:";
        public string T_SaveTableLayoutMenu  = "@Tabellen-Layout speichern...";
        public string T_TableLayoutStore  = "@Tabellen-Layout Store";
        public string T_ClearTableLayoutStore  = "@Tabellen-Layout [Store] leeren";
        public string T_ExportTableLayoutStore  = "@Tabellen-Layout [Store] exportieren...";
        public string T_ImportTableLayoutStore  = "@Tabellen-Layout [Store] importieren...";
        public string T1_ClearTableLayoutStoreQuestion  = "@Soll der Tabellen-Layout [Store] wirklich geleert werden ({0} Einträge)?";
        public string T1_RemoveTableLayoutContainerQuestion  = "@Soll das Tabellen-Layout '{0}' aus dem [Store] gelöscht werden?";
        public string T1_RemoveColumnLayoutQuestion  = "@Soll das Layout für die Spalte '{0}' aus dem Tabellen-Layout entfernt werden?";
        public string T1_RemoveColumnPositionQuestion  = "@Soll die Spalten-Position für die Spalte '{0}' aus dem Tabellen-Layout entfernt werden?";
        public string T1_RemoveColumnWidthQuestion  = "@Soll Spalten-Breite für die Spalte '{0}' aus dem Tabellen-Layout entfernt werden?";
        /// <summary>
        /// 840 resets all column layouts, and 841 to 843 name three parts that can be reset:
        /// layout, order and width.
        /// </summary>
        public string T_ColumnLayoutReset  = "@Alle Spalten-Layouts zurücksetzen";
        public string T_ResetColumns  = "@Layout";
        public string T_ResetOrder  = "@Reihenfolge";
        public string T_ResetWidth  = "@Breite";
        /// <summary>
        /// Advanced table layout dialog with two groups: layout inheritance, and the mode used when
        /// pulling a layout.
        /// </summary>
        public string T_AdvancedTableLayout  = "@Table-Layout: Erweiterte Optionen";
        public string T_AdvancedTableLayoutGroupInheritance  = "@Layout-Vererbung";
        public string T_AdvancedTableLayoutGroupMode  = "@Modus beim Ziehen eines Layouts";
        public string T_Analyses  = "@Analysen";
        public string T_Import  = "@Import";
        public string T_Export  = "@Export";
        public string T_FlowControl  = "@Schalter";
        public string T_Charts  = "@Diagramme";
        /// <summary>
        /// 852 is the case-sensitive option, the opposite wording of 249, and 853 trims text. 854
        /// to 857 are phonetic 'sounds like' operators in positive and negated forms, for whole
        /// values and for contained text.
        /// </summary>
        public string T_CaseSensitve  = "@Groß-, Kleinschreibung beachten";
        public string T_TrimText  = "@Text trimmen";
        public string T_SoundsLike  = "@klingt wie";
        public string T_ContainsTextThatSoundsLike  = "@enthält Text der klingt wie";
        public string T_DoesNotContainTextThatSoundsLike  = "@enthält keinen Text der klingt wie";
        public string T_SoundsNotLike  = "@klingt nicht wie";
        public string T_ColorPalette  = "@Farbpalette";
        public string T_Rename  = "@Umbenennen";
        public string T_Duplicate  = "@Duplizieren";
        public string T_DuplicateResource  = "@Ressource duplizieren";
        public string T_ResultName  = "@Ergebnisname";
        public string T_Tables  = "@Tabellen";
        public string T_OfTable  = "@aus Tabelle";
        public string T_ShowAll  = "@alle anzeigen";
        /// <summary>
        /// 866 to 868 save a table, a cell selection or apps as a resource.
        /// </summary>
        public string T_SaveTableAsResource_  = "@Tabelle als Ressource speichern...";
        public string T_SaveTableSelectionAsResourceTable_  = "@Ausgewählte Zellen als Ressource speichern...";
        public string T_SaveAppAsResource_  = "@Baustein(e) als Ressource speichern...";
        public string T_Resource  = "@Ressource";
        public string T_Total  = "@Gesamt";
        public string T_Portion  = "@Anteil";
        public string T_Percent  = "@Prozent";
        /// <summary>
        /// Set operations union and intersection, each marked with an ellipsis.
        /// </summary>
        public string T_Union_  = "@Vereinigungsmenge...";
        public string T_Intersection_  = "@Schnittmenge...";
        public string T_DataView  = "@Sichtungsmodus";
        public string T_SizeOnHarddrive  = "@Speicherplatz";
        public string T_SelectReference  = "@Referenz auswählen";
        /// <summary>
        /// Proxy texts: 878/879 are for authentication, 917 to 921 for the address, local bypass,
        /// connection test and setup, and 1012 is the switch to use a proxy.
        /// </summary>
        public string T_ProxyAuth  = "@Proxy Authentifizierung";
        public string T_ProxyAuth_  = "@Proxy Authentifizierung...";
        public string T_Username  = "@Benutzername";
        public string T_UserRole  = "@Rolle";
        public string T_Test  = "@Test";
        public string T_SaveSettings  = "@Einstellungen speichern";
        public string T_Notification  = "";
        public string T_InsertGroup  = "@Gruppe einfügen";
        public string T_JumpToAppNode  = "@Springe zu Baustein...";
        public string TLoginInfo  = "@Anmeldeinformationen";
        public string T_Teamviewer  = "@Teamviewer";
        public string T_Forum  = "@Forum";
        public string T_Roadmap  = "@Ideen/Roadmap";
        public string T_Downloadcenter_  = "@Download-Center...";
        public string T_VideoTutorials  = "@Video-Tutorials";
        public string T_Maintenance  = "@Wartung";
        public string T_Maintenance_  = "@Wartung...";
        /// <summary>
        /// Download center and update texts. 902 queries app versions online, while 903 determines
        /// the versions used in the project.
        /// </summary>
        public string T_UpdateAll  = "@Alle aktualisieren";
        public string T_Downloadcenter  = "@Download-Center";
        public string T_Download  = "@Herunterladen";
        public string T_Download_  = "@Herunterladen...";
        public string T_Component  = "@Komponente";
        public string T_Available  = "@Verfügbar";
        public string T_Check4Updates  = "@Nach Updates suchen";
        public string T_Check4AppVersions  = "@App-Versionen abfragen (Online)";
        public string T_Check4AppVersionsProject  = "@App-Versionen ermitteln (Projekt)";
        public string T_ExportReleaseCandidates  = "@Release-Kandidaten (Bausteine) exportieren";
        public string T_ApplicationLicense  = "@Programmlizenz";
        /// <summary>
        /// Directory labels: program, user data, program and app licenses, apps, downloaded apps,
        /// and project backups.
        /// </summary>
        public string T_ProgramDir  = "@Programm";
        public string T_UserDir  = "@Benutzerdaten";
        public string T_ApplicationLicenseDir  = "@Lizenzen (Programm)";
        public string T_TemplateLicenseDir  = "@Lizenzen (Bausteine)";
        public string T_TemplateDir  = "@Bausteine";
        public string T_TemplateDownloadDir  = "@Bausteine (Download)";
        public string T_BackupDir  = "@Backups (Projekte)";
        public string T_AddTemplateLicense  = "@Bausteinlizenz hinzufügen...";
        public string T_ColumnScript  = "@Skript";
        public string T_Remove  = "@Entfernen";
        /// <summary>
        /// {0} is the number of new columns.
        /// </summary>
        public string T1_NewColumns  = "@{0} neue Spalte(n)";
        public string T_ProxyAddress  = "@Adresse";
        public string T_BypassProxyOnLocal  = "@Lokale Adressen umgehen";
        public string T_TestConnection_  = "@Verbindung testen...";
        public string T_Proxy  = "@Proxy";
        public string T_ProxySetup  = "@Proxy Einstellungen";
        public string T_ExportToPng  = "@Als Grafik speichern";
        public string T_AssignParameter  = "@Parameter zuordnen";
        public string T_Assign  = "@Zuordnen";
        public string T_Sort_  = "@Sortieren...";
        /// <summary>
        /// 926 marks something allowed in a script, and 927 something that is not.
        /// </summary>
        public string T_ScriptOK  = "@Skript erlaubt";
        public string T_ScriptNotOK  = "@Nicht im Skript erlaubt";
        /// <summary>
        /// Date part names at 928 to 931, then weekday names from Monday at 932 through Sunday at
        /// 938.
        /// </summary>
        public string T_DayOfWeek  = "@Wochentag";
        public string T_Month  = "@Monat";
        public string T_DayOfMonth  = "@Tag des Monats";
        public string T_EndOfMonth  = "@Letzter Tag des Monats";
        public string T_Monday  = "@Montag";
        public string T_Tuesday  = "@Dienstag";
        public string T_Wednesday  = "@Mittwoch";
        public string T_Thursday  = "@Donnerstag";
        public string T_Friday  = "@Freitag";
        public string T_Saturday  = "@Samstag";
        public string T_Sunday  = "@Sonntag";
        public string T_ResetAll  = "@Alle Bausteine im Zweig aktualisieren";
        public string T_ResetAllPackage  = "@Alle Bausteine im Zweig aktualisieren (Datei laden)";
        public string T_Special  = "@Spezial";
        /// <summary>
        /// 942 resets apps, 943 imports app packages, and 944 is the ellipsis entry for maintenance
        /// mode.
        /// </summary>
        public string T_ResetTemplates  = "@Bausteine zurücksetzen";
        public string T_ImportAppPackage  = "@Bausteine importieren...";
        public string T_MaintenanceMode  = "@Wartungsmodus...";
        /// <summary>
        /// Log viewer texts run to 958 and again at 1006 to 1008. 949 to 953 are the column
        /// headers: timestamp, level, logger, message and source file.
        /// </summary>
        public string T_LogViewer  = "@Log Viewer";
        public string T_CurrentLogs  = "@Aktuelle Logs";
        public string T_LogArchive  = "@Log-Archiv";
        public string T_LogAllEntries  = "@Alle Log Einträge";
        public string T_LogColTimeStamp  = "@Zeitstempel";
        public string T_LogColLevel  = "@Level";
        public string T_LogColLogger  = "@Logger";
        public string T_LogColMessage  = "@Meldung";
        public string T_LogColSource  = "@Datei";
        public string T_LogSearch  = "@Suche:";
        public string T_LogSelectFile  = "@Log-File auswählen:";
        public string T_LogSelectedMessage  = "@Ausgewählte Meldung:";
        public string T_LogOpenFolder  = "@Verzeichnis im Explorer öffnen";
        public string T_LogRefresh  = "@Logdateien und Einträge neu einlesen";
        /// <summary>
        /// Texts for the Mcp release feature run to 1005. 961 to 968 name the individual release
        /// levels, and 969 marks a level that is not enabled.
        /// </summary>
        public string T_McpReleaseProjectStructure  = "@KI-Freigabe";
        public string T_McpReleaseLevelsAdjust  = "@Freigabestufen anpassen";
        public string T_McpReleaseLevelParameterValues  = "@Parameterwerte";
        public string T_McpReleaseLevelColumnNames  = "@Spaltennamen";
        public string T_McpReleaseLevelNodeNames  = "@Knotenbezeichnungen";
        public string T_McpReleaseLevelNodeComments  = "@Notizen an Knoten";
        public string T_McpReleaseLevelResourcePool  = "@Ressourcenpool";
        public string T_McpReleaseLevelAppTexts  = "@Bausteinbeschreibungen";
        public string T_McpReleaseLevelStatisticValues  = "@Spaltenstatistiken";
        public string T_McpReleaseLevelExecution  = "@Ausführen";
        public string T_McpReleaseLevelNotEnabled  = "@nicht freigeschaltet";
        /// <summary>
        /// Instance, PIN, locked-PIN state and client disconnect labels. 974, 976 and 977 label
        /// inserting an app and approving or rejecting the insert.
        /// </summary>
        public string T_McpInstanceId  = "@Instanz";
        public string T_McpPin  = "@PIN";
        public string T_McpPinLocked  = "@gesperrt";
        public string T_McpDisconnectClient  = "@Verbindung trennen";
        public string T_McpInsertNode  = "@App einfügen";
        public string T_McpHighlightColumn  = "@Hinweis";
        public string T_McpInsertNodeApprove  = "@Einfügen";
        public string T_McpInsertNodeReject  = "@Nicht einfügen";
        public string T_McpAssignmentReference  = "@(Verweis)";
        public string T_McpAssignmentRemoved  = "@(entfernt)";
        /// <summary>
        /// Short suffixes for assignment summaries. 980 takes a value count {0}, and 981 an added
        /// count {0} and a removed count {1}, so (3, 1) gives '@(3 hinzu, 1 weg)'. 982 takes the
        /// number of further items, and 980 and 982 use {0} despite the T_ prefix.
        /// </summary>
        public string T_McpAssignmentMultiple  = "@({0} Werte)";
        public string T2_McpAssignmentEdited  = "@({0} hinzu, {1} weg)";
        public string T_McpAssignmentMore  = "@und {0} weitere";
        /// <summary>
        /// {0} is a number followed directly by 's' with no space. This is another T_ field that
        /// needs an argument.
        /// </summary>
        public string T_McpSelectBadge  = "@Instanz aktivieren: {0}s";
        /// <summary>
        /// Run-through mode dialog texts run to 1005. 986 takes a target {0} and a coupling time
        /// {1}, 987 heads the list, and rows 996 to 1002 name each kind of action confirmed without
        /// a separate question. 1002 notes that statistics are still asked one at a time.
        /// </summary>
        public string T_McpRunThrough  = "@Durchlaufmodus";
        public string T_McpRunThroughDialogTitle  = "@Durchlaufmodus einschalten";
        public string T2_McpRunThroughFor  = "@Für: {0}, gekoppelt um {1}";
        public string T_McpRunThroughListHeader  = "@Ohne Einzelfrage bestätigt werden:";
        public string T_McpRunThroughPackage  = "@Paket:";
        public string T_McpRunThroughPackageHint  = "@danach fragt OAX im Chat nach";
        /// <summary>
        /// 990 captures the current state first, and 991 says this replaces the state captured
        /// earlier.
        /// </summary>
        public string T_McpRunThroughSnapshot  = "@Vorher den aktuellen Stand festhalten";
        public string T_McpRunThroughSnapshotReplaces  = "@ersetzt den festgehaltenen Stand";
        public string T_McpRunThroughAgentic  = "@Der Durchlaufmodus lohnt sich mit KI-Clients, die mehrere Schritte selbstständig hintereinander ausführen.";
        /// <summary>
        /// Lists the ways to end the mode and says that any change to the release levels ends it.
        /// </summary>
        public string T_McpRunThroughWaysOut  = "@Beenden: dieser Eintrag, KI-Freigabe aus, Abbruch eines Laufs. Jede Änderung der Freigabestufen beendet den Modus.";
        public string T_McpRunThroughSwitchOn  = "@Einschalten";
        public string T_McpRunThroughEnd  = "@Durchlaufmodus beenden";
        public string T_McpRunThroughRowInsert  = "@Apps und Zweige einfügen, Knoten kopieren und verschieben";
        public string T_McpRunThroughRowParameters  = "@Parameter setzen";
        public string T_McpRunThroughRowMappings  = "@Filter, Import- und Spaltenzuordnungen setzen";
        public string T_McpRunThroughRowRename  = "@Knoten umbenennen";
        public string T_McpRunThroughRowShow  = "@Knoten anzeigen (die Auswahl im Baum springt)";
        public string T_McpRunThroughRowExecute  = "@Knoten und Zweige ausführen";
        public string T_McpRunThroughRowStatistics  = "@Spaltenstatistiken - werden weiter einzeln gefragt";
        /// <summary>
        /// 1003 and 1005 take a level name {0}. Like 1004, which takes no argument, they begin with
        /// ' - ', so they read as additions after a row text from 996 to 1002.
        /// </summary>
        public string T1_McpRunThroughLevelOff  = "@ - Stufe aus: {0}";
        public string T_McpRunThroughFeatureNotEnabled  = "@ - diese Funktion ist aktuell nicht freigeschaltet";
        public string T1_McpRunThroughRenameGroupsOnly  = "@ - nur Gruppen, Stufe aus: {0}";
        public string T_LogCopyMessage  = "@Ausgewählte Meldung in die Zwischenablage kopieren";
        public string T_LogWordWrap  = "@Automatischer Zeilenumbruch";
        public string T_LogRowCount  = "@{0} Zeilen";
        public string T_LoadProject  = "@Projekt öffnen";
        /// <summary>
        /// 1010 and 1011 are the first and last value choices. 1013 to 1015 are match operators for
        /// a schema, a wildcard and a regex pattern.
        /// </summary>
        public string T_FirstValue  = "@Erster Wert";
        public string T_LastValue  = "@Letzter Wert";
        public string T_UseProxy  = "@Proxy verwenden";
        public string T_MatchesPattern  = "@entspricht Schema";
        public string T_MatchesWildcard  = "@entspricht Wildcard";
        public string T_IsRegex  = "@ist Regex Pattern";
        public string T_Customize_  = "@anpassen...";
        /// <summary>
        /// Bracketed marker for a hidden column. 1018 is the button that shows more details about
        /// an exception result.
        /// </summary>
        public string T_ColumnHidden  = "@[ausgeblendet]";
        public string T_ExceptionResultButtonMoreInfo  = "@Weitere Infos...";
      }

    }
    // #######################################################################################################################################################################################################


  }
}
