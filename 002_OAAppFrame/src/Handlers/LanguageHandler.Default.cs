/*
 * Holds the built-in German wording for error messages. Each public string field of the nested
 * C_Errors class, reached as LanguageHandler.C_AllText.C_AllMessages.C_Errors, starts with a
 * literal "@" and may carry .NET composite-format placeholders such as {0}, {1} or {0:N0}, which
 * are filled when a caller formats the text. For most entries, the digit after the leading T in
 * the name (as in T2_ or T3_) matches how many arguments the text expects. The placeholders in the
 * literal, not the name, decide what formatting needs. Line breaks are embedded as \r\n in most
 * entries and as a bare \n in a few.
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
                /// Groups the error texts as instance fields rather than constants. Each C_Errors
                /// object starts out with these literals, and any of them can be reassigned
                /// afterwards, so code reading a field gets whatever value that instance holds at
                /// the time.
                /// </summary>
                public class C_Errors
                {
                    public string T3_ExportResultFileNoPath = "@Export [{0}]: DATEI - Kein Dateipfad verfügbar, Export übersprungen ('{1}', Ref. '{2}').";
                    public string T3_ExportResultTableAppNodeNotFound = "@Export [{0}]: TABELLE - AppNode nicht gefunden, Export übersprungen ('{1}', Ref. '{2}').";
                    public string T3_ExportResultTextNoValue = "@Export [{0}]: TEXT - Kein Wert verfügbar, Export übersprungen ('{1}', Ref. '{2}').";
                    public string T2_ExportResultNotAvailable = "@Export [{0}]: Ergebnis nicht verfügbar, Export übersprungen. (Ref. '{1}')";
                    public string T2_ExportResultTargetPathUnresolvable = "@Export [{0}]: Zieldateipfad konnte nicht aufgelöst werden, Export übersprungen. (Ref. '{1}')";
                    /// <summary>
                    /// Uses the same three-slot order as the file, table and text entries above,
                    /// but has no kind word and reports a target directory that does not exist.
                    /// </summary>
                    public string T3_ExportResultTargetDirectoryNotFound = "@Export [{0}]: Zielverzeichnis existiert nicht, Export übersprungen ('{1}', Ref. '{2}').";
                    /// <summary>
                    /// {0} receives the conflicting path in quotes and {1} the reference in the
                    /// closing parenthesis. For example, ("out.csv", "R7") gives "Pfad 'out.csv'
                    /// wird ..." ending "(Ref. 'R7').".
                    /// </summary>
                    public string T2_ExportPathConflict_ProjectResults = "@Pfadkonflikt: Pfad '{0}' wird von mehreren Projektergebnissen referenziert (Ref. '{1}').";
                    /// <summary>
                    /// Same two-slot order as the entry above, but the closing parenthesis labels
                    /// {1} as "Export" instead of "Ref.". For example, ("out.csv", "E1") ends with
                    /// "(Export 'E1').".
                    /// </summary>
                    public string T2_ExportPathConflict_Setup = "@Pfadkonflikt: Pfad '{0}' wird von mehreren Export-Setups oder verschiedenen Ergebnissen als Ziel verwendet (Export '{1}').";
                    /// <summary>
                    /// {0} follows two bare \n breaks, so the text passed in appears after an empty
                    /// line. A multi-line argument keeps its own breaks.
                    /// </summary>
                    public string T1_ExportPathConflicts_SaveError = "@Das Projekt kann nicht gespeichert werden, da Pfadkonflikte in den Export-Ergebnissen vorliegen:\n\n{0}";
                    public string T_ProxyCheckFailed = "@Proxy-Check ist fehlgeschlagen - keine Update-Funktionalitäten verfügbar.";
                    public string T1_StartDebuggerException = "@Script Debugger START, Exception: {0}";
                    public string T_TextDialogFileImportErrorNullFile = "@Die Datei ist <NULL>";
                    /// <summary>
                    /// {0} sits after an empty line and takes the supported extensions as one
                    /// string; the entry adds no separators between items.
                    /// </summary>
                    public string T1_TextDialogFileImportErrorExtension = "@Die Datei hat eine nicht unterstützte Erweiterung.\r\nUnterstützte Erweiterungen sind:\r\n\r\n{0}";
                    /// <summary>
                    /// {0} is the rejected version shown in square brackets. The remaining lines
                    /// state the rule in prose: higher than [0.0], and no negative Major or Minor
                    /// part.
                    /// </summary>
                    public string T1_ExportAppInvalidVersion = "@Ungültige Versionsnummer: [{0}]\r\n\r\nEine Versionsnummer muss höher sein als [0.0]\r\nDie Zahlenwerte für [Major.Minor] dürfen nicht kleiner als 0 sein.";
                    /// <summary>
                    /// {0} follows "Baustein:" and {1} follows "Script:", each on its own line, so
                    /// the two language names appear one under the other.
                    /// </summary>
                    public string T2_AddAppScriptObjectFromClipboardLanguageMismatch = "@Die Programmiersprache des Bausteins stimmt nicht überein mit dem Script:\r\n\r\nBaustein: {0}\r\nScript: {1}";
                    public string T_ImportValueListFail = "@Die Liste konnte nicht aus der Zwischenablage importiert werden.";
                    /// <summary>
                    /// Starts with the same sentence as the plain import failure entry above, then
                    /// adds a second line naming duplicate Value or DisplayValue entries as the
                    /// cause.
                    /// </summary>
                    public string T_ImportValueListFailDuplicates = "@Die Liste konnte nicht aus der Zwischenablage importiert werden.\r\nDie Import-Liste enthält Einträge (Value oder DisplayValue), welche bereits existieren.";
                    public string T_ExportValueListFail = "@Die Liste konnte nicht in die Zwischenablage exportiert werden.";
                    public string T_KeywordsImportFail = "@Die Schlagworte konnten nicht aus der Zwischenablage importiert werden.";
                    public string T_KeywordsCopyFail = "@Die Schlagworte konnten nicht in die Zwischenablage kopiert werden.";
                    public string T_SignatureCopyFail = "@Die Signatur konnte nicht in die Zwischenablage kopiert werden.";

                    /// <summary>
                    /// This entry and the next four take the module name as their only argument,
                    /// always in single quotes after the word Baustein.
                    /// </summary>
                    public string T1_AppLocalizationDataImportFail = "@Die Lokalisierungsdatei konnte nicht für den Baustein '{0}' importiert werden.";
                    public string T1_AppLocalizationDataExportFail = "@Es wurden keine Lokalisierungsdateien für den Baustein '{0}' exportiert.";
                    public string T1_AppLocalizationDataImportFileMismatch = "@Die Lokalisierungsdatei passt nicht zum Baustein '{0}' und kann daher nicht importiert werden.";
                    public string T1_AppLocalizationDataImportNoDataAvailable = "@Für den Baustein '{0}' können keine Lokalisierungsdaten importiert werden.";
                    public string T1_AppLocalizationDataExportNoDataAvailable = "@Für den Baustein '{0}' können keine Lokalisierungsdaten exportiert werden.";
                    /// <summary>
                    /// {0} appears in square brackets before the colon, so a value such as "EN"
                    /// gives "@[EN]: Ungültiger Wert".
                    /// </summary>
                    public string T1_DeepLTranslateErrorInvalidValue = "@[{0}]: Ungültiger Wert";

                    public string T1_LocalizationTableInvalidLangID = "@Sprach-ID [{0}] ist ungültig.\r\nEine Sprach-ID muss aus zwei Buchstaben bestehen. (z.B. DE, EN, FR)";
                    /// <summary>
                    /// Language IDs are shown in square brackets here and message IDs in single
                    /// quotes in the next entry. Both are followed by a line saying the ID must be
                    /// unique.
                    /// </summary>
                    public string T1_LocalizationTableAddLangIdExists = "@Sprach-ID [{0}] existiert bereits.\r\nSprach-IDs müssen eindeutig sein.";
                    public string T1_LocalizationTableAddMessageExists = "@Message-ID '{0}' existiert bereits.\r\nMessage-IDs müssen eindeutig sein.";
                    /// <summary>
                    /// Has no placeholder; the source column is named [DEV] literally in both
                    /// sentences, so the text cannot reflect a different column name.
                    /// </summary>
                    public string T_LocalizationTableDeepLTranslationNoSourceTextItems = "@Es wurden keine Ausgangstexte für die Übersetzung in der Spalte [DEV] gefunden.\r\nBitte definieren Sie zuerst in Spalte [DEV] die Texte, welche übersetzt werden müssen.";

                    /// <summary>
                    /// {0} is placed on its own line after the colon, apart from the FEHLER prefix.
                    /// </summary>
                    public string T1_FileResultErrorDoesNotExist = "@FEHLER - Datei existiert nicht:\r\n{0}";
                    public string T_GDPDUReaderNoTableInfosAvailable = "@Es konnten keine Tabellen-Informationen in den GDPDU-Daten (Index.xml) gefunden werden.";
                    public string T1_GDPDUReaderTableNotExists = "@Tabelle '{0}' existiert nicht.";
                    /// <summary>
                    /// {0} is the searched directory; the file name Index.xml is fixed in the
                    /// literal, as in the entry two lines above.
                    /// </summary>
                    public string T1_GDPDUReaderNoIndexFileFound = "@Es konnte keine Datei 'Index.xml' im Verzeichnis '{0}' gefunden werden.";
                    /// <summary>
                    /// Has no slot and covers an empty -cwd value. The invalid-directory entry two
                    /// lines below takes the directory in {0}, directly followed by a period.
                    /// </summary>
                    public string T_ParamValueCwdEmpty = "@Parameterwert für -cwd darf nicht leer sein.";
                    /// <summary>
                    /// {0} is the project, and {1} and {2} are two details printed after
                    /// "EXCEPTION:", separated by a comma.
                    /// </summary>
                    public string T3_HeadlessModeGetProjectCultureException = "@Fehler beim Auslesen der Projekt-Sprachkultur. Projekt '{0}' - EXCEPTION: {1}, {2}";
                    public string T1_ParamValueCwdInvalidDirecory = "@Parameterwert für -cwd referenziert ein ungültiges Verzeichnis: {0}.";
                    public string T1_DebuggerExeDoesNotExist = "@Debugger ist nicht vorhanden: {0}";
                    public string T1_NoAppFoundWithGlobalID = "@Es konnte keine App mit ID '{0}' gefunden werden";
                    public string T_NoEntrySelected = "@Es wurde kein Eintrag ausgewählt.";
                    public string T_NoSeriesTypesSelected = "@Es wurde kein Serientyp ausgewählt";
                    public string T1_NoCultureInfoFound = "@Es konnte keine CultureInfo gefunden werden für: {0}";
                    public string T1_InvalidCultureInfoName = "@Ungültiger Kultur-Bezeichner: {0}";
                    /// <summary>
                    /// {0:N0} formats the upper bound as a whole number with group separators and
                    /// no decimals, following the formatting culture. For example, 25000 shows as
                    /// "25.000" under de-DE and "25,000" under en-US, so the prompt reads "zwischen
                    /// 1 und 25.000". The lower bound 1 is fixed in the text.
                    /// </summary>
                    public string T1_GotoTableRowNumberValueError = "@Ungültige Eingabe:\r\nBitte geben Sie einen Wert zwischen 1 und {0:N0} ein.";
                    /// <summary>
                    /// This header and the next two have no placeholder and end without a line
                    /// break, so text joined directly after them would continue on the same line.
                    /// </summary>
                    public string T_DropResourceFilesFoldersErrorsHeader = "@Folgende Dateien konnten nicht verschoben werden:";
                    public string T_DeleteResourceFilesFoldersErrorsHeader = "@Beim Löschen der Dateien/Verzeichnisse aus dem Ressourcenpool sind Fehler aufgetreten";
                    public string T_PasteResourceFilesFoldersErrorsHeader = "@Beim Einfügen der Dateien/Verzeichnisse aus der Zwischenablage sind Fehler aufgetreten";
                    /// <summary>
                    /// The two user-cancel texts differ only in the quoted operation name:
                    /// 'Einfügen' (paste) here and 'Löschen' (delete) on the next line.
                    /// </summary>
                    public string T_PasteResourceFilesFoldersUserCancel = "@Der Vorgang 'Einfügen' wurde durch den Benutzer abgebrochen.";
                    public string T_DeleteResourceFilesFoldersUserCancel = "@Der Vorgang 'Löschen' wurde durch den Benutzer abgebrochen.";
                    public string T_PasteResourceFilesFoldersError = "@Keine Informationen für 'Einfügen' in Zwischenablage gefunden, oder Zielverzeichnis ist ungültig.";
                    /// <summary>
                    /// Reports the zero file count with the literal "= 0"; no number is formatted
                    /// in.
                    /// </summary>
                    public string T_PasteResourceFilesFoldersError2 = "@Die Anzahl der zu kopierenden Dateien beim Vorgang 'Einfügen' ist = 0.";
                    public string T3_PasteResourceFilesFoldersError3 = "@EXCEPTION beim Kopieren des Ordners '{0}' nach '{1}' | {2}";
                    public string T3_PasteResourceFilesFoldersError4 = "@EXCEPTION beim Kopieren der Datei '{0}' nach '{1}' | {2}";
                    /// <summary>
                    /// {0} comes last, after an empty line that follows three short instruction
                    /// lines, so the duplicate file path stands apart.
                    /// </summary>
                    public string T1_DuplicateRessourceFileExists = "@Datei existiert bereits!\r\nDuplizieren nicht möglich.\r\nBitte wählen Sie ein anderes Ziel (Name, Verzeichnis).\r\n\r\n{0}";
                    public string T1_SelectedCellsToRessourceFail = "@Ressourcen-Datei konnte nicht erstellt werden:\r\n{0}";
                    /// <summary>
                    /// No placeholder; the missing training data is identified by the file pattern
                    /// *.traineddata written into the text.
                    /// </summary>
                    public string T_OcrErrorNoTessdata = "@Keine Texterkennung via OCR möglich:\r\nEs wurden keine Tesseract Trainingsdaten gefunden (*.traineddata).";

                    public string T_PassWordCheckMismatch = "@Die beiden eingetragenen Passwörter sind nicht identisch.";
                    /// <summary>
                    /// States the password rule in prose: a password made only of whitespace or
                    /// control characters, such as TAB or line breaks, is refused. The entry above
                    /// covers two entered passwords that differ.
                    /// </summary>
                    public string T_PassWordEmpty = "@Passwörter dürfen nicht nur aus Leertext oder Steuerzeichen (TAB, Zeilenumbruch, etc.) bestehen.";
                    public string T_ProjectLockedInvalidPassword = "@Projekt ist gesperrt: Passwort ist ungültig.";
                    /// <summary>
                    /// {0} is the working-directory path on its own line, followed by an empty line
                    /// and a paragraph of guidance. The guidance names the property field
                    /// 'Arbeitsverzeichnis (Projekt CWD)' and says that removing the entry falls
                    /// back to the project file's folder.
                    /// </summary>
                    public string T1_ProjectWorkingDirectoryNotFound = "@Der Pfad des Arbeitsverzeichnisses ist aktuell nicht gültig:\r\n{0}\r\n\r\nDer Ordner existiert nicht oder ist nicht erreichbar. Liegt er auf einem Netzlaufwerk, prüfen Sie die Verbindung, sonst legen Sie ihn wieder an oder wählen Sie am Projektknoten unter Eigenschaften im Feld 'Arbeitsverzeichnis (Projekt CWD)' ein anderes Verzeichnis. Entfernen Sie den Eintrag, gilt der Ordner der Projektdatei.";
                    /// <summary>
                    /// Companion to the entry above with the same {0} layout. It reports the
                    /// project file's folder instead and says a run without its own working
                    /// directory works in that folder.
                    /// </summary>
                    public string T1_ProjectFileDirectoryNotFound = "@Der Pfad der Projektdatei ist aktuell nicht gültig:\r\n{0}\r\n\r\nDer Ordner existiert nicht oder ist nicht erreichbar. Ohne eigenes Arbeitsverzeichnis arbeitet ein Lauf in diesem Ordner. Liegt er auf einem Netzlaufwerk, prüfen Sie die Verbindung, sonst legen Sie ihn wieder an oder wählen Sie am Projektknoten unter Eigenschaften im Feld 'Arbeitsverzeichnis (Projekt CWD)' ein Verzeichnis.";
                    public string T1_VendorKeyLoadFail = "@Vendor-Key konnte nicht geladen werden:\r\n{0}";
                    /// <summary>
                    /// {0} is an error number shown in parentheses, inserted as passed.
                    /// </summary>
                    public string T1_VendorKeyNotSupported = "@Dieser Herstellerschlüssel wird von dieser OAX-Version nicht unterstützt (Fehlernummer {0}).";

                    /// <summary>
                    /// Placeholders appear out of order: {1} is the format string in quotes and {0}
                    /// the parameter number appended to -par. So (3, "yyyy-MM-dd") gives
                    /// "Format-String 'yyyy-MM-dd' übergeben für -par3".
                    /// </summary>
                    public string T2_HeadlessModeFormatStringNoDateTimeParam = "@Format-String '{1}' übergeben für -par{0}, aber Parameter ist NICHT vom Date/Time Typ.";
                    public string T1_HeadlessModeResultRestoreHandlerTimeout = "@Timeout ({0} Minuten)";
                    /// <summary>
                    /// Again out of order: {1} is the parameter number inside -par{1}cu and {0} the
                    /// culture name at the end. So ("fr-FR", 2) gives "@-par2cu | ...
                    /// (SystemSettings.xml): fr-FR". The invalid-name variant two lines below keeps
                    /// the same order.
                    /// </summary>
                    public string T2_HeadlessModeParamCultureNameWhitelist = "@-par{1}cu | Parameter Culture-Name ist nicht in der Whitelist (SystemSettings.xml): {0}";
                    /// <summary>
                    /// The project-level entries use the fixed switch -cu and only {0} for the
                    /// culture name. This one names SystemSettings.xml; the invalid-name entry two
                    /// lines below does not.
                    /// </summary>
                    public string T1_HeadlessModeProjectCultureNameWhitelist = "@-cu | Projekt Culture-Name ist nicht in der Whitelist (SystemSettings.xml): {0}";
                    public string T2_HeadlessModeInvalidParamCultureName = "@-par{1}cu | Parameter Culture-Name ist ungültig: {0}";
                    public string T1_HeadlessModeInvalidProjectCultureName = "@-cu | Projekt Culture-Name ist ungültig: {0}";
                    public string T_HeadlessModeWrongNumParams = "@Falsche Parameter-Anzahl...";
                    public string T_AppExportNameEmpty = "@Der Name der App darf nicht leer sein.";
                    /// <summary>
                    /// {0} is the module's version and {1} the template's. For example, ("1.2",
                    /// "1.1") gives "Version Baustein = 1.2, Version Baustein-Template = 1.1". The
                    /// entry below states the rule that the template version must be higher.
                    /// </summary>
                    public string T2_AppUpdateFailVersionInner = "@Version Baustein = {0}, Version Baustein-Template = {1}";
                    public string T1_AppUpdateFailVersion = "@Baustein kann nicht aktualisiert werden: Die Versionsnummer des geladenen Baustein-Templates muss höher sein als die des Bausteins '{0}'";
                    public string T1_AppUpdateFailEarlierKey = "@Der Baustein '{0}' kann nicht aktualisiert werden: Das Baustein-Template ist mit einem älteren Herstellerschlüssel signiert als der Baustein im Projekt.";
                    /// <summary>
                    /// {0} is the expected GlobalID and {1} the given one, in that order.
                    /// </summary>
                    public string T2_AppUpdateFailGlobalIdMismatchInner = "@Erwartet = {0}, Gegeben = {1}";
                    public string T1_AppUpdateFailGlobalIdMismatch = "@Baustein kann nicht aktualisiert werden: Das geladene Baustein-Template ist nicht kompatibel mit dem Baustein '{0}' (GlobalID mismatch)";
                    /// <summary>
                    /// {0} is the template name in quotes and {1} a second value in parentheses
                    /// right after it.
                    /// </summary>
                    public string T2_AppUpdateBranchFailNoMatchFound = "@Für das geladene Baustein-Template '{0}' ({1}) wurden im Zweig keine kompatiblen Bausteine gefunden.";
                    public string T_AppUpdateBranchFail = "@Bei der Aktualisierung der Bausteine im Zweig sind Fehler aufgetreten.";
                    public string T1_AppUpdateFailTemplateGlobalIdEmpty = "@Baustein kann nicht aktualisiert werden: Die GlobalID des geladenen Baustein-Templates '{0}' ist leer.";
                    public string T1_AppUpdateFailGlobalIdEmpty = "@Baustein kann nicht aktualisiert werden: Die GlobalID des Bausteins '{0}' ist leer.";

                    public string T_ImportAppPackageNoAppsInZip = "@Die geladene ZIP Datei enthält KEINE Bausteinvorlagen (*.oatx).";
                    /// <summary>
                    /// This entry and the next end with \r\n, so joining them keeps each on its own
                    /// line. For example, with 4 the count entry reads "Anzahl Fehler während des
                    /// Importvorgangs: 4" followed by a line break.
                    /// </summary>
                    public string T_ImportAppPackageAppImportFailLog = "@Bitte prüfen Sie das openAnalyzerX Logfile für Details.\r\n";
                    public string T1_ImportAppPackageAppImportFailCount = "@Anzahl Fehler während des Importvorgangs: {0}\r\n";

                    /// <summary>
                    /// The three numbered exception variants cover the backup, writing the updated
                    /// resource, and overwriting or renaming it, each with {0} on a new line after
                    /// the colon. The fail entry after them quotes {0} after an empty line.
                    /// </summary>
                    public string T1_ConvertAnalysisUpdateException = "@Es konnte kein Backup für die Baustein-Ressource angelegt werden:\r\n{0}";
                    public string T1_ConvertAnalysisUpdateException2 = "@Die aktualisierte Version der Baustein-Ressource konnte nicht geschrieben werden:\r\n{0}";
                    public string T1_ConvertAnalysisUpdateException3 = "@Die Baustein-Ressource konnte nicht überschrieben/umbenannt werden:\r\n{0}";
                    public string T1_ConvertAnalysisUpdateFail = "@Die Baustein-Ressource konnte nicht aktualisiert werden:\r\n\r\n'{0}'";
                    /// <summary>
                    /// {0} is the expression on its own line; {1} follows after an empty line.
                    /// </summary>
                    public string T2_SearchPatternCheckFailed = "@Pattern Check ist fehlgeschlagen für Ausdruck:\r\n{0}\r\n\r\n{1}";
                    public string T1_FreezeAppExceptions = "@Beim Einfrieren des Bausteins '{0}' sind Fehler aufgetreten.\r\nDas Einfrieren wird rückgängig gemacht.";
                    public string T1_AppNotFound = "@Der benötigte Baustein konnte nicht gefunden werden.\r\n\r\n[GlobalID] = {0}";
                    public string T1_ReleaseCandidatMissingGlobalId = "@Der Baustein '{0}' kann nicht als Release-Kandidat markiert werden: Keine globale ID vorhanden.";
                    public string T1_ReleaseCandidatNoGuidInGlobalId = "@Der Baustein '{0}' kann nicht als Release-Kandidat markiert werden: Die globale ID enthält keine (valide) GUID.";
                    public string T1_ReleaseCandidatNoLicenseBinding = "@Der Baustein '{0}' kann nicht als Release-Kandidat markiert werden: Keine Lizenzbindung vorhanden.";
                    /// <summary>
                    /// {0} is the module name and {1} the minimum program version the text demands.
                    /// For example, ("Import", "2.5") ends with "muss mindestens 2.5 sein.".
                    /// </summary>
                    public string T2_ReleaseCandidatMinRequiredVersionTooLow = "@Der Baustein '{0}' kann nicht als Release-Kandidat markiert werden: Die minimal benötigte Programmversion muss mindestens {1} sein.";
                    public string T_AddAppIconMissingGlobalId = "@Eine Änderung des Baustein-Icons ist nicht zulässig, da die globale ID der App leer oder nicht definiert ist.\r\nBitte weisen Sie der App eine globale ID zu, welche eine (valide) GUID beinhaltet.";
                    public string T_AddAppIconNoGuidInGlobalId = "@Eine Änderung des Baustein-Icons ist nicht zulässig, da die globale ID der App keine (valide) GUID beinhaltet.";
                    public string T1_ResourceFileWrongExtension = "@Eine Ressourcendatei mit der Dateinamenerweiterung '{0}' kann nicht in den Projektbaum eingefügt werden.";
                    /// <summary>
                    /// Out of order: {1} is the count in square brackets and {0} the list of
                    /// rejected types after an empty line. So ("*.exe", 1) gives "[1] unerlaubte
                    /// Dateitypen:" and then "*.exe". The text points to the
                    /// ResourcePoolExtensionWhiteList entry in SystemConfig.xml.
                    /// </summary>
                    public string T2_ResourceTableImportExtensions = "@Die Liste der gewählten Dateien enthält [{1}] unerlaubte Dateitypen:\r\n\r\n{0}\r\n\r\nBitte prüfen Sie die Einträge in der 'SystemConfig.xml'\r\n(ResourcePoolExtensionWhiteList).";
                    public string T_ResourceTableChecksumErrorExceptionInner2 = "@Der Inhalt der Datei könnte manipuliert worden sein. Der Datenimport wird abgebrochen.";
                    /// <summary>
                    /// {0} is the computed checksum and {1} the one stored in the file. The entry
                    /// above adds, without a placeholder, that the import is aborted.
                    /// </summary>
                    public string T2_ResourceTableChecksumErrorExceptionInner = "@Die berechnete Checksumme ({0}) stimmt nicht überein mit der Checksumme, welche in der Datei hinterlegt wurde ({1}).";
                    public string T_LockedResourceInvalidPassword = "@Ressource ist gesperrt: Passwort ist ungültig.";

                    /// <summary>
                    /// {0} is placed after an empty line and takes the detail of the start-file
                    /// failure.
                    /// </summary>
                    public string T1_ExportBatchFileExportFailed = "@Die Start-Datei konnte nicht geschrieben werden:\r\n\r\n{0}";
                    /// <summary>
                    /// This entry and the next three have no placeholder. Each names one missing
                    /// precondition: a saved, non-empty project; parameter information;
                    /// command-line information; a successful save.
                    /// </summary>
                    public string T_ExportBatchFileProjectEmptyNotSaved = "@Start-Datei kann nicht geschrieben werden: Das Projekt ist leer, oder es wurde noch nicht gespeichert.";
                    public string T_ExportBatchFileMissingProjectParamInfos = "@Start-Datei kann nicht geschrieben werden: Es liegen keine Informationen zu Projekt-Parametern vor.";
                    public string T_ExportBatchFileMissingBatchInfos = "@Start-Datei kann nicht geschrieben werden: Die benötigten Informationen für den Kommandozeilenbefehl konnten nicht ermittelt werden.";
                    public string T_ExportBatchFileSaveFailed = "@Start-Datei kann nicht geschrieben werden: Das Projekt konnte nicht gespeichert werden.";
                    public string T_ExportBatchFileInvalidPath = "@Ungültiger Dateipfad für Export-Datei (*.bat).";
                    public string T_ExportBatchFileMissingInfo = "@Start-Datei kann nicht geschrieben werden: Es fehlen benötigte Informationen.";
                    public string T_ProjectConvertBackupError = "@Es konnte kein Backup für die konvertierte Projektdatei erzeugt werden.";
                    /// <summary>
                    /// {0} is the marked platform inside the quoted phrase. The entry below takes
                    /// the running platform in {0} and the compatible ones in {1}.
                    /// </summary>
                    public string T1_NotOSPlatformCompatibleException = "@Dieser Baustein wurde als 'inkompatibel mit der aktuellen Plattform (OS: {0})' markiert.";
                    public string T2_NotOSPlatformCompatibleExceptionInner = "@Ausführende Plattform ist: {0}. Baustein ist kompatibel mit: {1}.";
                    public string T_TableFreeTextSearchEmptyPattern = "@Suchbegriff darf nicht leer sein.";
                    public string T_TableFreeTextSearchNoColumnSelected = "@Bitte wählen Sie mindestens 1 Spalte für die Suche aus.";
                    public string T_ExtractReleaseCandidatesErrors = "@Folgende Vorlagen-Dateien konnten nicht exportiert werden:";
                    public string T_LoadOAxResourceFile = "@Die OAx-Ressourcen-Datei konnte nicht geladen werden.";
                    public string T_PDFImportSaveTableTemplate = "@Der markierte Bereich und alle Trenner konnten nicht als Template gespeichert werden.";
                    public string T_ResTableEditor_CopyClipboardFailed = "@Es konnten keine Daten in die Zwischenablage kopiert werden.";
                    public string T_SaveSymbolFailed = "@Symbol konnte nicht gespeichert werden.\r\nDie benötigten Daten können nicht extrahiert werden.";
                    /// <summary>
                    /// Ends with two line breaks and has no placeholder, so text appended to it
                    /// starts after an empty line. The description entry below has the same shape.
                    /// </summary>
                    public string T_SaveSymbolFailedList = "@Folgende App-Symbole konnten nicht extrahiert und gespeichert werden:\r\n\r\n";
                    public string T_SaveDescriptionFailedList = "@Folgende App-Beschreibungen konnten nicht extrahiert und gespeichert werden:\r\n\r\n";

                    public string T1_FileNotExist = "@Datei '{0}' existiert nicht!";
                    public string T1_FileNotLoad = "@Datei '{0}' konnte nicht geladen werden";
                    public string T1_ErrorsFound = "@{0} Fehler aufgetreten";
                    public string T1_ParamCheck_AssignmentMissing = "@Parameter '{0}' enthält keine Zuordnung.";
                    public string T1_ParamCheck_AssignmentMissingButOptional = "@Parameter '{0}' wird durch den optionalen Wert zugeordnet.";
                    public string T1_ParamCheck_TargetElementMissing = "@Der Zuordnung des Parameters '{0}' bezieht sich auf einen nicht mehr vorhandenen Baustein.";
                    /// <summary>
                    /// Out of order: {1} is the property ID and {0} the tree element. So ("Node1",
                    /// "P5") gives "... mit der ID 'P5' auf dem Baumelement 'Node1'".
                    /// </summary>
                    public string T2_ParamCheck_AssignedProperyMissing = "@Der zugeordnete Wert konnte nicht gefunden werden. Gesucht wird die Eigenschaft mit der ID '{1}' auf dem Baumelement '{0}'";
                    public string T1_ParamCheck_AssignmentPropertyTypeMissmatch = "@Parameter '{0}' enthält Zuordnungen auf einen falschen Datentyp.";
                    public string T_ParamCheck_NoReference = "@Keine Referenz ausgewählt";
                    /// <summary>
                    /// {0} is the switch name. The text covers both a switch with no value and one
                    /// directly followed by another switch.
                    /// </summary>
                    public string T1_CMD_ParamError = "@Der Parameter {0} hat keinen zugewiesenen Wert, oder es folgt direkt ein weiterer Parameter.";
                    public string T_AlreadyAssigned = "@Der Wert wurde bereits zugewiesen und kann nicht mehr verändert werden";
                    /// <summary>
                    /// {0} is an error number in parentheses, in the same way as the vendor-key,
                    /// license-signature and program-file entries.
                    /// </summary>
                    public string T1_AppSignatureCheckFailed = "@Die Signaturprüfung für den Baustein ist gescheitert (Fehlernummer {0}).";
                    public string T2_NoEditRightsForApp = "@Für den Baustein '{0}' liegen keine Berechtigungen zum Editieren vor. (GlobalID: {1})";
                    public string T_ExportErrorNoSignature = "@Der Baustein konnte nicht exportiert werden, da er nicht Signiert werden konnte";
                    public string T_ExportErrorNoAppName = "@Der Baustein kann nicht exportiert werden:\r\n\r\nDer Baustein-Name darf nicht leer sein.";
                    /// <summary>
                    /// This entry and the next two refuse an export and each take the module name
                    /// in {0}.
                    /// </summary>
                    public string T1_NoLicenseBinding = "@Der Baustein '{0}' besitzt keine Lizenzbindung und kann deshalb nicht exportiert werden.";
                    public string T1_NoGlobalID = "@Der Baustein '{0}' besitzt keine globale ID und kann deshalb nicht exportiert werden.";
                    public string T1_GlobalIDNoGuid = "@Die globale ID des Bausteins '{0}' beinhaltet keine (valide) GUID. Der Baustein kann deshalb nicht exportiert werden.";
                    public string T1_SelectedNodeIsNotApp = "@Der ausgewählte Knoten '{0}' im Projektbaum ist kein Baustein.";
                    public string T_SelectedNodeIsNull = "@Es ist aktuell kein Knoten im Projektbaum ausgewählt.";
                    public string T_MultipleProgramLicenses = "@Es wurden mehrere Programlizenzen im Lizenzverzeichnis gefunden. Bitte legen Sie nur die aktuellste Lizenz in dieses Verzeichnis.";
                    /// <summary>
                    /// {0} receives the list of license files between two empty lines, and the text
                    /// then says the program will now be closed. The entry two lines below uses the
                    /// same layout when no license file is found.
                    /// </summary>
                    public string T1_MultipleProgramLicenses2 = "@Es wurden mehrere Programlizenzen im gewählten Lizenzverzeichnis gefunden:\r\n\r\n{0}\r\n\r\nDieses Verzeichnis darf lediglich eine Programmlizenz-Datei enthalten.\r\n\r\nDas Programm wird nun beendet.";
                    public string T_NoProgramLicense = "@Es liegt keine gültige Programmlizenz vor.";
                    public string T1_NoProgramLicense2 = "@Im gewählten Lizenzverzeichnis konnte keine Programmlizenz-Datei gefunden werden:\r\n\r\n{0}\r\n\r\nDas Programm wird nun beendet.";
                    public string T1_ReferenceNotFound = "@Die DLL '{0}' konnte nicht gefunden werden";
                    public string T_CouldNotPreLoad = "@Die Vorschau konnte nicht geladen werden.\r\nStellen Sie sicher, dass die Parameter dieses Bausteins gesetzt sind";
                    /// <summary>
                    /// {0} is the module ID and {1} the property ID, both inside one parenthesis.
                    /// </summary>
                    public string T2_PropertyNotFound = "@Das referenzierte Property (Baustein ID: {0}, Property ID: {1}) ist nicht vorhanden";
                    /// <summary>
                    /// {0} is the column and {1} the table. For example, ("Amount", "Sales") gives
                    /// "Die Tabellenspalte 'Amount' wurde in der Tabelle 'Sales' nicht gefunden".
                    /// </summary>
                    public string T2_ColumnDoesNotExist = "@Die Tabellenspalte '{0}' wurde in der Tabelle '{1}' nicht gefunden";
                    public string T1_SeriesValueNotSet = "@Für die Datenserie '{0}' wurden nicht alle benötigten Serienwerte gesetzt";
                    public string T1_SeriesTypeNotSupported = "@Serientyp '{0}' wird nicht unterstützt";
                    public string T1_NoSeriesLayout = "@Für die Datenserie '{0}' ist kein Layout angegeben";
                    public string T_SeriesNameNotSet = "@Serienname nicht gesetzt";
                    /// <summary>
                    /// {0} sits between "unterstützt" and "Werte" to name the kind of values. For
                    /// example, "X" gives "Keine Datenseries unterstützt X Werte".
                    /// </summary>
                    public string T1_NoSeriesSupportsXValues = "@Keine Datenseries unterstützt {0} Werte";
                    public string T1_TableNotFound = "@Die Tabelle '{0}' wurde in der Datenbank nicht gefunden";
                    public string T_LabelColumnNotSet = "@Beschriftungsspalte nicht ausgewählt";
                    public string T1_DuplicateSeriesName = "@Serienname '{0}' ist bereits vergeben";
                    public string T1_AppLoadingError = "@Der Baustein unter '{0}' konnte nicht geladen oder lokalisiert werden ";
                    public string T1_LanguageNotFound = "@Die Sprache '{0}' konnte nicht geladen werden";
                    public string T1_NoEditor = "@Für das Objekt {0} ist kein Editor definiert";
                    /// <summary>
                    /// {0} is the parameter, {1} the allowed maximum and {2} the number assigned.
                    /// For example, ("Cols", 3, 5) gives "... erlaubt nur bis zu 3 Zuordnungen. 5
                    /// Werte wurden zugeordnet".
                    /// </summary>
                    public string T3_ParamCheck_TooManyAssignments = "@Der Parameter '{0}' erlaubt nur bis zu {1} Zuordnungen. {2} Werte wurden zugeordnet";
                    /// <summary>
                    /// Has no placeholder despite the T1_ name, so an argument passed to composite
                    /// formatting does not show in the result.
                    /// </summary>
                    public string T1_ParamCheck_TargetAppNotExecuted = "@Der referenzierte Baustein ist nicht ausgeführt";
                    public string T1_AppAlreadyRegistered = "@Ein anderer Baustein mit der Lokalen ID '{0}' ist bereits im Projekt-Baum vorhanden";
                    public string T1_ChartTypeNotSupported = "@Der Diagrammtyp '{0}' wird nich unterstützt";
                    public string T1_ParameterReferenceInvalid = "@Die Referenz auf den Parameter '{0}' ist ungültig";
                    public string T_EmptyAssignment = "@Eine Parameterzuweisung enthält keinen Wert";
                    public string T_DataObjectValueNotSet = "@Der Wert des Datenobjektes ist nicht gesetzt";
                    public string T_DataObjectValueWrongType = "@Der Wert des Datenobjektes hat den falschen Datentyp";
                    public string T1_DataObjectInvalidValue = "@Der Wert '{0}' des Datenobjekts ist ungültig";
                    /// <summary>
                    /// Uses a bare \n before the second sentence, which names a likely missing
                    /// internet connection.
                    /// </summary>
                    public string T_ApplicationUpdateCheckFailed = "@Die Prüfung auf eine neue Programmversion ist fehlgeschlagen!\nWahrscheinlich besteht keine Internetverbindung.";
                    public string T1_AppDownloadFailed = "@Der Download des Bausteins '{0}' ist fehlgeschlagen";
                    public string T1_DataPoolAlreadyExists = "@Datenpool '{0}' existiert bereits";
                    public string T1_DirectoryDoesNotExist = "@Ordner '{0}' existiert nicht";
                    public string T1_RelativePathNoProjectRoot = "@Der relative Pfad '{0}' kann nicht aufgelöst werden, da kein Projekt-Speicherpfad und kein Arbeitsverzeichnis definiert sind. Bitte speichern Sie das Projekt zunächst, oder legen Sie ein Arbeitsverzeichnis fest.";
                    public string T1_ResourcePoolFolderIsOAXRepository = "@Das ausgewählte Verzeichnis ist das openAnalyzerX 'Repository' oder ein Unterverzeichnis davon und kann nicht als Ressourcen-Pool Verknüpfung hinzugefügt werden.\r\n\r\n{0}";
                    public string T_NameNotSet = "@Der Name wurde nicht gesetzt";
                    public string T1_DirectoryAlreadyExists = "@Das Verzeichnis '{0}' existiert bereits";
                    public string T_ValueListCouldNotBeGenerated = "@Die Werte der Auswahlliste konnten nicht erzeugt werden. Stellen Sie sicher, dass alle anderen Parameter des Bausteins zugewiesen sind";
                    /// <summary>
                    /// Needs two arguments despite the T1_ name: {0} is the parameter and {1} the
                    /// minimum number of columns. Formatting it with only one argument makes .NET
                    /// composite formatting throw a FormatException.
                    /// </summary>
                    public string T1_ParamCheck_NotEnoughColumnsSelected = "@Für den Parameter '{0}' wurden nicht genug Tabellenspalten ausgewählt. Er benötigt mindestens {1} ausgewählte Spalte(n).";
                    /// <summary>
                    /// {0} is the icon name; the allowed sizes 16x16 and 32x32 are fixed in the
                    /// text.
                    /// </summary>
                    public string T1_WrongIconDimensions = "@Das Icon '{0}' hat die falschen Maße. Erlaubt sind 16x16 Pixel und 32x32 Pixel";
                    public string T_DatabaseMoveError = "@Beim Verschieben der Datenbank ist ein Fehler aufgetreten";
                    /// <summary>
                    /// {0} is the overlapping path, set between two empty lines; the text then asks
                    /// for a folder outside it.
                    /// </summary>
                    public string T1_SaveTargetOverlapsProjectData = "@Das Projekt kann hier nicht gespeichert werden: Das Speicherziel überschneidet sich mit dem Arbeitsverzeichnis der Projektdaten.\r\n\r\n{0}\r\n\r\nBitte wählen Sie einen Ordner außerhalb dieses Verzeichnisses.";
                    /// <summary>
                    /// {0} is the requested column count and {1} the supported maximum. For
                    /// example, (500, 256) gives "(500) ... (max. 256)".
                    /// </summary>
                    public string T2_ColumnCountExceedsExcelMaxColumnCount = "@Die geforderte Anzahl Spalten ({0}) übersteigt die maximal von Excel unterstütze Spaltenanzahl (max. {1})";
                    public string T1_AppHasNoOwner = "@Der Baustein {0} hat keinen Hersteller";
                    public string T1_VendorKeyDoesNotMatchApp = "@Sie haben nicht den passenden Herstellerschlüssel für den Baustein {0} geladen.";
                    public string T1_NameAlreadyExists = "@Name '{0}' ist schon vergeben";
                    public string T1_ProjectAlreadyOpen = "@Das Projekt {0} ist bereits in einer anderen Session geöffnet";
                    public string T1_CannotInitiallyCopyTemplates = "@Die Bausteine konnten nicht initialisiert werden, da Sie keine Schreibberechtigung für das Verzeichnis '{0}' besitzen.";
                    public string T1_AppUpdateFailed = "@Das Update des Bausteins '{0}' ist fehlgeschlagen. Womöglich haben Sie keine Schreibberechtigung auf das Baustein-Verzeichnis.";
                    public string T_CouldNotRegisterExtension = "@Dateiendung konnte nicht registriert werden, womöglich haben Sie keine Berechtigung dazu";
                    public string T_SheetDimensionsMissing = "@Die Dimensionen des Tabellenblattes konnten in der Excel-Datei nicht gefunden werden (Anzahl der verwendeten Zeilen und Spalten). Das Öffnen und erneute Speichern der Datei mit Excel könnte das Problem beheben - Excel korrigiert/erzeugt beim Speichern wahrscheinlich den fehlenden Eintrag.";
                    public string T_XAxisNotSorted = "@Die X-Achsen Beschriftungen können nicht sortiert werden";
                    public string T1_PathAlreadyExists = "@Der Pfad '{0}' existiert bereits";
                    /// <summary>
                    /// {0} is the source project version and {1} the target, in from-to order.
                    /// </summary>
                    public string T2_ConverterFromToDoesNotExist = "@Es existiert keine Konvertierung von Projektversion {0} zu Projektversion {1}";
                    public string T1_DBColumnFileNotFound = "@Das Datenfile für die Tabellenspalte '{0}' wurde nicht gefunden";
                    public string T1_DBColumnInUse = "@Die Tabellenspalte '{0}' wird gerade verwendet";
                    public string T2_DuplicateColumnException = "@Die Tabellenspalte '{0}' ist in der Tabelle '{1}' bereits vorhanden";
                    public string T_InvalidPassword = "@Das Passwort ist nicht korrekt!";
                    /// <summary>
                    /// {0} and {1} are the first and last record of the range; for example, (1,
                    /// 500) gives "Datensätze 1 - 500".
                    /// </summary>
                    public string T2_PreviewFailed = "@Die Vorschau der Datensätze {0} - {1} konnte nicht geladen werden.";
                    public string T1_NoDataSet = "@Für die Spalte '{0}' wurde kein Datenfile angegeben.";
                    public string T_ReqiredTableMissing = "@Eine benötigte Tabelle wurde nicht gefunden. Stellen Sie sicher, dass alle Bausteine, von denen dieser Baustein abhängt, ausgeführt sind.";
                    /// <summary>
                    /// {0} is the name that needs the missing table data. The next three entries
                    /// carry related text with no placeholders: an instruction to rerun numbered
                    /// steps in order, a note for frozen steps, and a preview hint.
                    /// </summary>
                    public string T1_ResultDataMissing = "@Die Daten eines Tabellenergebnisses, das '{0}' benötigt, fehlen. Welche Schritte in welcher Reihenfolge neu ausgeführt werden müssen, zeigt \"Weitere Infos...\".";
                    public string T_ResultDataMissingChain = "@Führen Sie die nummerierten Schritte in dieser Reihenfolge neu aus:";
                    public string T_ResultDataMissingFrozen = "@eingefroren - zuerst auftauen";
                    public string T_ResultDataMissingPreview = "@Die Daten dieses Ergebnisses fehlen. Führen Sie den Schritt neu aus.";
                    public string T1_WriteRecordErrorInLine = "@Fehler beim schreiben der Excel Datei in Zeile {0}";
                    public string T1_OpenExcelFile = "@Die Excel Datei '{0}' konnte nicht geöffnet werden. Falls Sie die Excel-Datei bereits geöffnet haben, schließen Sie diese und versuchen Sie es erneut. Haben Sie die Excel-Datei nicht gerade offen ist diese vielleicht fehlerhaft. Probieren Sie bitte aus, ob Sie diese Datei in Excel öffnen können.";
                    /// <summary>
                    /// {0} is the rejected path; the 255-character figure is written into the text,
                    /// not taken from an argument.
                    /// </summary>
                    public string T1_PathToLong = "@Der Pfad '{0}' ist zu lang. Der Pfad darf höchstens 255 Zeichen lang sein.";
                    public string T1_InitialTemplateCopyFailed = "@Beim initialisieren der Bausteine ist ein Fehler aufgetreten. Dateipfad: '{0}'";
                    /// <summary>
                    /// {0} and {1} sit inside angle brackets: the parameter and its maximum number
                    /// of values.
                    /// </summary>
                    public string T2_ParameterMaxAssignments = "@Parameter <{0}> darf nicht mehr als <{1}> Werte zugeordnet haben.";
                    public string T_ParameterListDelimiterEmpty = "@Der Delimiter für eine Parameterliste darf kein Leer-String '' sein.";
                    /// <summary>
                    /// {0} and {1} are appended to "par" inside angle brackets, so (12, 9) gives
                    /// "&lt;par12&gt; ... Max-ID: &lt;par9&gt;".
                    /// </summary>
                    public string T2_ParameterIdUnknown = "@Die Parameter-ID <par{0}> kann im Projekt nicht zugeordnet werden. Max-ID: <par{1}>";
                    public string T_ProjectFinishedTaskFailed = "@[ERROR] Bei der Ausführung des Projektes sind Fehler aufgetreten.";
                    /// <summary>
                    /// {0} is the Windows user name in angle brackets. {1} is the license file
                    /// path, placed after an empty line and a label line.
                    /// </summary>
                    public string T2_WindowsUserNotInLicenseBinding = "@Die Prüfung der Lizenzbindung ist fehlgeschlagen.\r\n\r\nDer aktuelle Windows Benutzer <{0}> ist nicht in der Lizenzdatei eingetragen.\r\n\r\nLizenzdatei:\r\n{1}";
                    public string T1_LicenseBindingCheckFailed = "@Die Prüfung der Lizenzbindung ist fehlgeschlagen.\r\n\r\nLizenzdatei:\r\n{0}";
                    /// <summary>
                    /// {0} takes the expiry date. With no format specifier, a DateTime argument is
                    /// shown in the formatting culture's default date-and-time pattern.
                    /// </summary>
                    public string T1_LicenseExpired = "@Die Programmlizenz ist am {0} abgelaufen.";
                    public string T1_LicenseFileNotFound = "@Die Lizenzdatei:\r\n\r\n{0}\r\n\r\n...konnte nicht gefunden werden.";
                    /// <summary>
                    /// {0} is the error number and {1} the license file path, which follows an
                    /// empty line and a label line, as in the binding-check entries above.
                    /// </summary>
                    public string T2_LicenseSignatureCheckFailed = "@Die Signaturprüfung für die Lizenzdatei ist gescheitert (Fehlernummer {0}).\r\n\r\nLizenzdatei:\r\n{1}";

                    public string T2_ProgramFileNotUsable = "@Die Prüfung einer Programmdatei ist gescheitert (Fehlernummer {0}).\r\n\r\nDatei:\r\n{1}";

                    public string T2_StartupFileNotUsed = "@Die Datei '{0}' wird nicht verwendet (Fehlernummer {1}).";
                    /// <summary>
                    /// {0} is the folder and {1} the error number; the entry above uses the same
                    /// order with a file name.
                    /// </summary>
                    public string T2_StartupFolderNoFiles = "@Im Verzeichnis '{0}' fehlen erforderliche Dateien (Fehlernummer {1}).";


                    public string T1_LicenseInvalidScope = "@Kein Eintrag für Produktzuordnung (License.Scope) gefunden:\r\n\r\n{0}";
                    /// <summary>
                    /// Needs two arguments despite the T1_ name: {1} is the product, shown first,
                    /// and {0} the license file path at the end. So ("lic.xml", "Suite") prints
                    /// Suite before lic.xml. Formatting it with one argument throws a
                    /// FormatException.
                    /// </summary>
                    public string T1_LicenseInvalidScope2 = "@Lizenzdatei ist nicht gültig für das Produkt:\r\n{1}\r\n\r\nLizenzdatei:\r\n{0}";
                    public string T1_LicenseLoadError = "@Fehler beim Laden der Programmlizenz!\r\n\r\n{0}";
                    public string T_TableLayoutNameError = "@Der Layout-Name darf nicht leer sein!";
                    public string T_TableLayoutContainerRemoveError = "@Das gewählte Tabellen-Layout konnte nicht gelöscht werden!";
                    public string T_TableLayoutNoMatchingColumns = "@Das Tabellen-Layout enthält keine passenden Spalten-Layouts (Name, Datentyp).";
                    public string T_TableLayoutInvalidMappingNoColumnsAssigned = "@Ungültiges Mapping:\r\nEs wurden keine Spalten zugeordnet.";
                    public string T_TableLayoutInvalidMapping = "@Ungültiges Mapping:";
                    /// <summary>
                    /// {0} is a count; for example, 2 gives "Keine Zuordnung (Anzahl=2):". The
                    /// entry below has the same shape for columns mapped more than once.
                    /// </summary>
                    public string T1_TableLayoutInvalidMappingNoAssignments = "@Keine Zuordnung (Anzahl={0}):";
                    public string T1_TableLayoutInvalidMappingMultiAssignments = "@Mehrfach zugeordnet (Anzahl={0}):";
                    public string T_ExecuteDependenciesError = "@Beim Ausführen der benötigten Vorgänger-Bausteine (Abhängigkeiten) ist ein Fehler aufgetreten.\r\nDie Ausführung des Bausteines wurde deshalb abgebrochen.";
                    public string T_ExportForVersionTargetFileError = "@Die Zieldatei für den Export darf nicht identisch sein mit dem aktuell geladenen Projekt.";
                    public string T_ExportForVersionEmptyVersionError = "@Die Eingabe für die Zielversion darf nicht leer sein.";
                    /// <summary>
                    /// The pattern [X.X.XXXX] is only wording. It describes one character each for
                    /// the first two parts and four for the last, as in 1.2.3456.
                    /// </summary>
                    public string T_ExportForVersionVersionPatternError = "@Die Eingabe für die Zielversion enspricht nicht dem Pattern [X.X.XXXX].";
                    /// <summary>
                    /// {0} is the current program version in brackets; the text asks for a target
                    /// version lower than it.
                    /// </summary>
                    public string T1_ExportForVersionVersionNumberError = "@Die eingegebene Zielversion muss niedriger sein als die aktuelle Programmversion [{0}].";
                    public string T1_AppNotInstalled = "@Benötigte App ist nicht installiert.\r\n\r\n[GlobalID] = {0}";
                    public string T1_AppNotFoundInStore = "@Baustein '{0}' konnte nicht im App-Store gefunden werden.";
                    public string T_DownloadCenterUpdateAllErrors = "@Beim Aktualisieren der Bausteine sind Fehler aufgetreten:";
                    /// <summary>
                    /// This entry and the next each label one line, with {0} as the module name or
                    /// the exception text, and follow the header line above.
                    /// </summary>
                    public string T1_DownloadCenterUpdateAllErrorAppName = "@Baustein: {0}";
                    public string T1_DownloadCenterUpdateAllErrorException = "@Fehler/Exception: {0}";
                    /// <summary>
                    /// Timeout variant of the open-failure entry, with the same {0} file name. It
                    /// omits the hint that the file may be damaged.
                    /// </summary>
                    public string T1_OpenExcelFileTimeout = "@Die Excel Datei '{0}' konnte nicht geöffnet werden (Timeout bei Dateizugriff). Falls Sie die Excel-Datei bereits geöffnet haben, schließen Sie diese und versuchen Sie es erneut.";

                    /// <summary>
                    /// No placeholder. It refers to the option 'Nach Export komprimieren' by its
                    /// label, tying a ZIP target path to that option being switched on.
                    /// </summary>
                    public string T_ExportResultSaveInvalidZipTarget = "@Der gewählte Dateipfad darf keine ZIP-Datei sein, wenn die Option 'Nach Export komprimieren' nicht aktiviert ist.";
                    public string T_ExportResultSaveError = "@Das Ergebnis konnte nicht exportiert werden.";
                    public string T_ExportResultBatchModeNoResults = "@Es sind keine Ergebnisse zum Exportieren vorhanden.";

                }
            }
        }
    }
}
