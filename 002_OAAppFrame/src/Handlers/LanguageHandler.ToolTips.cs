/*
 * Holds the German default tooltip texts as public string fields of C_ToolTips, nested in
 * LanguageHandler.C_AllText. There are no methods: callers read a field and, where the text has
 * format items such as {0}, fill them through string.Format or an equivalent with matching
 * arguments. In this class the digit after the T in a name equals the number of format items the
 * text expects, and T_ names without a digit mostly have none. The fields are neither const nor
 * readonly, so an instance's values can be replaced by assignment at run time. Every value begins
 * with '@', and that character is part of the stored text.
 */
namespace OAAppFrame.Handlers
{
    // ##########################################################################################################
    public partial class LanguageHandler
    {
        // ------------------------------------------------------------------------------------------------------
        public partial class C_AllText
        {
            // --------------------------------------------------------------------------------------------------
            public class C_ToolTips
            {
                /// <summary>
                /// Resize hints for an expandable area. The first says more content is available
                /// and the second says to drag here to change the height. Neither has a format
                /// item, so both can be shown without formatting.
                /// </summary>
                public string T_ResizeDescriptionMore = "@Mehr Inhalt verfügbar";
                public string T_ResizeDescriptionHeight = "@Hier ziehen, um die Höhe anzupassen.";
                public string T_ResultAvailable = "@Ergebnis verfügbar";
                public string T_ResultNotAvailable = "@Ergebnis NICHT verfügbar";
                public string T_ProjectResultExportFileWrittenInfo = "@Infos zum letzten Export:";
                public string T1_ProjectResultExportFileWrittenInfoPath = "@Pfad: {0}";
                public string T1_ProjectResultExportFileWrittenInfoTimestamp = "@Zeitpunkt: {0}";
                public string T1_ProjectResultExportFileWrittenInfoSize = "@Dateigröße: {0}";
                public string T1_ProjectResultExportMetaInfoExtension = "@Dateierweiterung: {0}";
                public string T1_ProjectResultExportMetaInfoLengthChars = "@Länge: {0} Zeichen";
                public string T1_ProjectResultExportMetaInfoRowCount = "@Zeilenanzahl: {0}";
                public string T2_ProjectResultExportMetaInfoTableDimensions = "@Tabellen-Dimensionen: {0} Spalten, {1} Zeilen";
                public string T1_ProjectResultExportMetaInfoType = "@Typ: {0}";
                public string T1_ProjectResultExportMetaInfoPNGSize = "@Size: {0}";
                /// <summary>
                /// The \r\n before {0} makes the export path start on its own line, so a long path
                /// does not continue after the label.
                /// </summary>
                public string T1_ProjectResultExportMetaInfoTargetPath = "@Export Pfad:\r\n{0}";
                /// <summary>
                /// This text and the next end in \r\n, so when several such lines are appended one
                /// after another in a tooltip, each starts on a new line without the caller adding
                /// a separator.
                /// </summary>
                public string T1_NodeProjectResults = "@Anzahl Projekt Ergebnisse: {0}\r\n";
                public string T1_NodeProjectExportResults = "@Anzahl Export Ergebnisse: {0}\r\n";
                /// <summary>
                /// Signature-failure text with one {0} for the error number. The next field repeats
                /// the same wording and appends a note that the item was marked as checked for this
                /// session, so both take the same single argument.
                /// </summary>
                public string T1_NodeAppSignatureCheckFailed = "@Signaturprüfung gescheitert (Fehlernummer {0})";
                public string T1_NodeAppSignatureCheckFailedReviewed
                    = "@Signaturprüfung gescheitert (Fehlernummer {0}) - in dieser Sitzung als geprüft markiert";
                /// <summary>
                /// Labels for the size column of the tree. They cover a step plus all steps below
                /// it, the sum of a group, and a step with no data files of its own that reads from
                /// the table it was built from, for example a filter.
                /// </summary>
                public string T_TreeSizeSumTooltip = "@Summe dieses Schritts und aller Schritte darunter";
                public string T_TreeSizeGroupSumTooltip = "@Summe aller Schritte in dieser Gruppe";
                public string T_TreeSizeNoOwnDataTooltip
                    = "@Keine eigenen Datendateien - der Schritt liest aus der Tabelle, aus der er entstanden ist (z. B. ein Filter)";
                /// <summary>
                /// Root-node size text. Its {0} receives the total size of the working directory,
                /// which the text says includes backups of frozen steps.
                /// </summary>
                public string T1_TreeSizeRootTooltip
                    = "@Summe aller Schritte. Arbeitsverzeichnis insgesamt: {0} (mit Sicherungen eingefrorener Schritte)";
                /// <summary>
                /// Runtime-column labels for a step with no measured run in this session and for a
                /// frozen step that no run recalculates. Neither takes an argument.
                /// </summary>
                public string T_TreeRuntimeNotMeasuredTooltip = "@Keine Laufzeit gemessen - der Schritt ist in dieser Sitzung nicht erfolgreich gelaufen";
                public string T_TreeRuntimeFrozenTooltip = "@Eingefroren - wird bei keinem Lauf neu gerechnet";
                /// <summary>
                /// The two literal parts are joined at compile time into one string. The \r\n at
                /// the end of the first part breaks the tooltip between the description of the test
                /// and the explanation of the read and write measurement.
                /// </summary>
                public string T_PerformanceTest
                    = "@Startet einen Performance-Test für das aktuell vom openAnalyzerX verwendete Datenbank-Cache-Verzeichnis.\r\n"
                    + "In diesem Verzeichnis werden temporäre Test-Daten geschrieben, wieder eingelesen und die jeweiligen Lese- und Schreib-Raten gemessen.";
                public string T_EmptyReleaseNotes = "@Keine Release Notes vorhanden.";
                public string T_LocalizationEditorTableDefaultColumn
                    = "@Die Werte dieser Spalte können nur in den Parameter-Einstellungen des Bausteins geändert werden. (Default Sprache)";
                public string T_RefreshViewProjectTree = "@Aktualisiert die Ansicht von allen Knoten im Projektbaum (neu zeichnen)";
                public string T_RefreshViewNode = "@Aktualisiert die Ansicht von diesem Knoten (neu zeichnen)";
                public string T_RefreshViewBranch = "@Aktualisiert die Ansicht von allen Knoten im Zweig (neu zeichnen)";
                /// <summary>
                /// First of eight texts explaining the condition search mode. This one introduces
                /// the syntax, the next three give the pattern (#)[OPERATOR][WERT], the allowed
                /// operators and the value types, and the last two are examples.
                /// </summary>
                public string T_TableSearchModeCondition = "@Der Zelleninhalt muss die gegebene Bedingung erfüllen. " +
                    "Eine Bedingung kann mit folgender Syntax definiert werden:";
                public string T_TableSearchModeCondition2 = "@(#)[OPERATOR][WERT]";
                /// <summary>
                /// The operators are listed with ';' as the separator inside the text. The
                /// semicolons are display text only and are not part of the syntax the tooltip
                /// describes.
                /// </summary>
                public string T_TableSearchModeCondition3 = "@[OPERATOR]  ...  >;>=;<;<=;=;==";
                public string T_TableSearchModeCondition4 = "@[WERT]  ...  Zahl, Datum, oder Zeitstempel";
                /// <summary>
                /// The '#' modifier restricts a condition to numeric cells so that text cells are
                /// skipped. The '&amp;' line after it describes joining several conditions with a
                /// logical AND.
                /// </summary>
                public string T_TableSearchModeCondition5 = "@#  ...  Numerischer Modifikator: Wenn gesetzt, dann werden Zellen mit Text nicht geprüft";
                public string T_TableSearchModeCondition6 = "@&  ...  Mehrere (#)[OPERATOR][WERT] Bedingungen können mit dem & Operator UND-verknüpft werden";
                /// <summary>
                /// The \r\n\r\n after "Beispiele:" leaves an empty line before the first example.
                /// In the example text, "&gt;=40.000 &amp; &lt;=55.000" means a value between
                /// 40.000 and 55.000, with texts interpreted as numbers.
                /// </summary>
                public string T_TableSearchModeCondition7 = "@Beispiele:\r\n\r\n"
                    + ">=40.000 & <=55.000\r\n"
                    + "...  Wert als Zahl muss zwischen 40.000 und 55.000 liegen (Texte werden als Zahl interpretiert)";
                /// <summary>
                /// Companion example using the '#' modifier on both conditions. Here text cells are
                /// ignored instead of being interpreted as numbers, which is the contrast to the
                /// previous field.
                /// </summary>
                public string T_TableSearchModeCondition8 = "@#>=40.000 & #<=55.000\r\n"
                    + "...  Wert in numerischer Spalte muss zwischen 40.000 und 55.000 liegen (Texte werden ignoriert)";
                /// <summary>
                /// Regex mode description split over three lines by the embedded \r\n sequences. It
                /// has no format items.
                /// </summary>
                public string T_TableSearchModeRegex = "@Der Zelleninhalt muss dem Regulären Ausdruck (Regex) entsprechen.\r\nEin regulärer Ausdruck ist eine Beschreibung von Mengen von Zeichenketten\r\nmit Hilfe bestimmter syntaktischer Regeln.";
                /// <summary>
                /// In this regular (non-verbatim) string "\\." stores a single backslash before the
                /// dot, so the tooltip shows [0-9]{2}\.[0-9]{2}. The quantifiers {2} and {4} look
                /// like format items to string.Format, so this text is shown as is and not
                /// formatted.
                /// </summary>
                public string T_TableSearchModeRegex2 = "@Beispiel:\r\n\r\n"
                    + "[0-9]{2}\\.[0-9]{2}\\.[0-9]{4} [0-9]{2}:[0-9]{2}:[0-9]{2}\r\n"
                    + "...  Beschreibt eine Kombination von Ziffern, welche einem Datum-Zeitstempel 'dd.MM.yyyy HH:mm:ss' entspricht.";
                public string T_TableSearchModeContains = "@Der Zelleninhalt muss den Suchbegriff enthalten.";
                /// <summary>
                /// Introduces wildcard mode. The trailing " +" joins it to the second line at
                /// compile time, and the list of placeholders follows in the next field.
                /// </summary>
                public string T_TableSearchModeWildcard = "@Der Zelleninhalt muss dem Suchmuster entsprechen.\r\n" +
                    "Das Suchmuster kann Platzhalter enhalten:";
                /// <summary>
                /// One line per wildcard, joined with \r\n: '*' for any run of characters, '?' for
                /// one character, '#' for one digit, and bracket lists with and without '!'. The
                /// square brackets are display text and are not format items.
                /// </summary>
                public string T_TableSearchModeWildcard2 = "@*  ...  Kein oder mehrere beliebige Zeichen\r\n" +
                    "?  ...  Ein beliebiges einzelnes Zeichen\r\n" +
                    "#  ...  Eine beliebige einstellige Zahl (0-9)\r\n" +
                    "[charlist]  ...  Ein beliebiges einzelnes Zeichen in 'charlist'\r\n" +
                    "[!charlist]  ...  Ein beliebiges einzelnes Zeichen, das NICHT in 'charlist' ist";
                /// <summary>
                /// Resource-table editor checkbox hints. This one explains that the culture decides
                /// how numbers and dates are read in, and the next explains that the first row
                /// becomes the column headers.
                /// </summary>
                public string T_ResTableEditor_CheckUseCulture = "@Aktivieren Sie diese Checkbox, wenn Sie die Sprachkultur für die Tabellendaten festlegen möchten.\r\n"
                    + "Die Sprachkultur definiert, wie Zahlen- und Datumswerte beim Einlesen interpretiert werden müssen.";
                public string T_ResTableEditor_CheckHasHeader = "@Aktivieren Sie diese Checkbox, wenn die erste Zeile der Tabelle als Tabellen-Header interpretiert werden soll.\r\n"
                    + "Wenn aktiviert, werden die Inhalte der ersten Zeile als Spaltenüberschriften in der Tabelle im Projekt verwendet.";
                public string T1_StackedBarControlMoreGroupDetails = "@Mehr Details anzeigen (max. {0} Gruppen)";
                public string T_TableSearchColumnSelect = "@Tabellenspalten auswählen (Suche eingrenzen)";
                public string T_TableSearchColumnSelectReset = "@Spalten-Auswahl zurücksetzen";
                public string T_ShowHideOcrSetup = "@OCR Einstellungen anzeigen/ausblenden";
                /// <summary>
                /// Lock and unlock hints for a project. Locking sets a password that is then needed
                /// to open the project, and unlocking removes it after the password is entered.
                /// </summary>
                public string T_LockProject = "@Sperrt das Projekt, indem ein Passwort gesetzt wird. Das Passwort wird anschließend benötigt, um das Projekt zu öffnen.";
                public string T_UnLockProject = "@Hebt die Sperrung für das Projekt auf, indem das Passwort entfernt wird. Die Eingabe des Passwortes ist hierfür notwendig.";
                /// <summary>
                /// License status texts. The T_ ones are complete on their own, and the T1 ones
                /// below take one value each: an error number, an expiry value or a creation value.
                /// </summary>
                public string T_TemplateLicenseExpiryUnlimited = "@Gültig bis: unbegrenzt";
                public string T_TemplateLicenseExpired = "@Lizenz ist abgelaufen";
                public string T_TemplateLicenseUsernameNotFound = "@Benutzername nicht gefunden";
                public string T_TemplateLicenseBindingCheckFailed = "@Prüfung der Lizenzbindung fehlgeschlagen";
                public string T1_TemplateLicenseSignatureCheckFailed = "@Signaturprüfung gescheitert (Fehlernummer {0})";
                public string T1_TemplateLicenseExpiryUntil = "@Gültig bis: {0}";
                public string T1_TemplateLicenseCreated = "@Erzeugt: {0}";
                public string T2_TemplateLicenseOk = "@OK\r\n{0}\r\n{1}";
                /// <summary>
                /// Rejected-license variant with three format items, each on its own line after
                /// "ABGELEHNT". All three arguments must be supplied, or string.Format throws
                /// FormatException.
                /// </summary>
                public string T3_TemplateLicenseSkipped = "@ABGELEHNT\r\n{0}\r\n{1}\r\n{2}";
                /// <summary>
                /// OCR marker tooltip taking the recognised text, a guess and a confidence value,
                /// in that order. The confidence starts on its own line after the "Konfidenz:"
                /// label.
                /// </summary>
                public string T3_OcrConfMarkerTag = "@Text: {0}\r\nGuess: {1}\r\nKonfidenz:\r\n{2}";
                /// <summary>
                /// Contains the literal "{?}" to name the placeholder that replaces doubtful OCR
                /// text. Since "{?}" is not a valid format item, string.Format on this text throws
                /// FormatException, so it is displayed without formatting.
                /// </summary>
                public string T_OcrConfLevelError = "@Texte mit dieser Markierung konnten bei der OCR Analyse nicht korrekt erkannt werden.\r\n"
                    + "Alle zweifelhaften Inhalte wurden durch {?} Platzhalter ersetzt.\r\n"
                    + "Bitte prüfen Sie die OCR Einstellungen und ändern Sie dort den Modus und/oder das Konfidenzlevel.";
                public string T_OcrConfLevelOk = "@Texte mit dieser Markierung wurden laut OCR Analyse wahrscheinlich korrekt erkannt.";
                public string T_OcrMode = "@Texterkennung via OCR (Tesseract)";
                public string T_OcrTessdata = "@Sprachmodell (Tesseract)";
                public string T_OcrTessmode = "@Tesseract Modus (Layout Analyse)";
                public string T_OcrPlainTextMode = "@Seite neu laden im \"Nur-Text-Modus\"";
                public string T_OcrPlainTextFont = "@Schriftart, mit der die PDF-Seite neu gerendert wird";
                /// <summary>
                /// Also contains the literal "{?}" and so cannot go through string.Format. The text
                /// explains that every character under the chosen confidence threshold is replaced
                /// by that placeholder.
                /// </summary>
                public string T_OcrConfidence = "@Prozentuale Konfidenz (Schwellwert)\r\n"
                    + "Der Konfidenzwert gibt an, mit wieviel Prozent Wahrscheinlichkeit die OCR Engine ein Zeichen korrekt erkannt hat.\r\n"
                    + "Alle Zeichen, die den gewählten Schwellwert unterschreiten, werden durch einen Platzhalter {?} ersetzt.";
                /// <summary>
                /// Warning that an app's name differs from its identifier in the store even though
                /// the GlobalID is the same. The text has no format item.
                /// </summary>
                public string T_AppExportAppNameWarning = "@!Achtung! Dieser Name stimmt nicht mit dem Bezeichner der App im AppStore überein! (Gleiche GlobalID)";
                /// <summary>
                /// Hints for optional parameters and for showing or hiding them, followed by the
                /// hints for the search bar controls: mode, case sensitivity, history, direction,
                /// find all and close.
                /// </summary>
                public string T_OptionalParameters = "@Dieser Parameter ist optional";
                public string T_OptionalParametersShow = "@Optionale Parameter einblenden";
                public string T_OptionalParametersHide = "@Optionale Parameter ausblenden";
                public string T_SearchComboMode = "@Suchmodus";
                public string T_SearchCaseSensitive = "@Groß-/Kleinschreibung beachten";
                public string T_SearchHistory = "@Zuletzt verwendet";
                public string T_SearchDown = "@Suche: vorwärts";
                public string T_SearchUp = "@Suche: rückwärts";
                public string T_SearchFilter = "@Alle Treffer ermitteln und anzeigen";
                public string T_SearchClose = "@Suche schließen";
                /// <summary>
                /// Its {0} receives the name of the app that has no license. The name is placed
                /// inside single quotes by the text itself, so the caller passes the bare name.
                /// </summary>
                public string T1_DownloadCenterAppNoLicense = "@Für den Baustein '{0}' liegt keine Lizenz vor.";
                public string T_LicenseInfo = "@Lizenzinformationen anzeigen";
                /// <summary>
                /// Texts for leaving maintenance mode and for the user and developer modes. The
                /// "Aktueller Modus" pair states the current mode, while the shorter pair labels
                /// the mode to switch to.
                /// </summary>
                public string T_MaintenanceModeOff = "@Wartungsmodus beenden";
                public string T_CurrentApplicationModeUser = "@Aktueller Modus: Benutzer";
                public string T_ChangeApplicationModeUser = "@Modus: Benutzer";
                public string T_CurrentApplicationModeDeveloper = "@Aktueller Modus: Entwickler";
                public string T_ChangeApplicationModeDeveloper = "@Modus: Entwickler";
                public string T_TableRowEdit = "@Zeile wird editiert";
                public string T_TableRowNew = "@Neue Zeile";
                /// <summary>
                /// The @ in front of the quote makes this a verbatim literal, which only turns off
                /// backslash escapes. The '@' inside the quotes stays part of the value, as in
                /// every other field here.
                /// </summary>
                public string T_ResourceTableEditorLockTable
                    = @"@Ressource sperren: Es können keine Änderungen gespeichert werden ohne Angabe des Passworts.";
                public string T_ResourceTableEditorUnLockTable
                    = @"@Ressource entsperren: Eingabe des Passworts ist notwendig.";
                public string T_ExportBatchFileCopyCommand = @"@Kommandozeile in Zwischenablage kopieren.";
                public string T_ExportBatchFileCopyGrid = @"@Parameter-Informationen in Zwischenablage kopieren.";
                public string T_TableFreeTextSearchDialogTitleAllCols = @"@Suche erfolgte über alle Tabellenspalten.";
                /// <summary>
                /// A verbatim first part is joined to a regular second part, so the "\r\n\r\n"
                /// there becomes two real line breaks. {0} takes the number of searched columns and
                /// {1} their list, which appears after an empty line.
                /// </summary>
                public string T2_TableFreeTextSearchDialogTitleSelCols
                    = @"@Suche erfolgte über {0} Tabellenspalte(n):"
                    + "\r\n\r\n{1}";
                /// <summary>
                /// Describes testing the scripts of all apps in the project tree for compiler
                /// errors. The next field asks for the target folder used when extracting release
                /// candidates.
                /// </summary>
                public string T_ProjectTestAppScripts
                    = @"@Testet alle Skripte für alle Bausteine im Projektbaum auf Compiler-Fehlermeldungen (Exceptions).";
                public string T_ProjectExtractReleaseCandidateOutputPath = "@Zielverzeichnis für extrahierte Baustein-Apps wählen.";
                public string T_ReferenceValue = @"@Wert referenzieren";
                public string T_SetValue = @"@Wert eingeben";
                /// <summary>
                /// Result-status texts. The record count needs no argument, while each T1 field
                /// below takes one {0}: a count of NULL, True or False values, a shortest or
                /// longest string, or the minimum, maximum, average or sum of the column.
                /// </summary>
                public string T_ResultStatus_RecordCount = @"@Anzahl Datensätze der Tabelle";
                public string T1_ResultStatus_NullValueCount = @"@Anzahl <NULL> Werte der Spalte: {0}";
                public string T1_ResultStatus_TrueCount = @"@Anzahl True der Spalte: {0}";
                public string T1_ResultStatus_FalseCount = @"@Anzahl False der Spalte: {0}";
                public string T1_ResultStatus_MinStrLen = @"@Kürzeste Zeichenfolge der Spalte: {0}";
                public string T1_ResultStatus_MaxStrLen = @"@Längste Zeichenfolge der Spalte: {0}";
                public string T1_ResultStatus_MinValue = @"@Minimalwert der Spalte: {0}";
                public string T1_ResultStatus_MaxValue = @"@Maximalwert der Spalte: {0}";
                public string T1_ResultStatus_AverageValue = @"@Durchschnittswert der Spalte: {0}";
                public string T1_ResultStatus_SumValue = @"@Summe der Spalte: {0}";
                public string T_ChangeColumnView = @"@Spalten-Ansicht wechseln";
                public string T_SelectTable = @"@Tabelle auswählen";
                /// <summary>
                /// Short category labels for pools, templates, table layouts, import, export,
                /// analyses, favourites, switches, charts and "Alle". They are plain texts without
                /// format items.
                /// </summary>
                public string T_ResourcePools = @"@Ressourcenpools";
                public string T_AppStore = @"@Bausteinvorlagen";
                public string T_TableLayoutStore = @"@Tabellenlayouts";
                public string T_Import = @"@Import";
                public string T_Export = @"@Export";
                public string T_Analyses = @"@Analysen";
                public string T_Favorites = @"@Favoriten";
                public string T_FlowControl = @"@Schalter";
                public string T_Charts = @"@Diagramme";
                public string T_All = @"@Alle";
                /// <summary>
                /// Column-count labels for hidden columns and for new columns. Neither takes an
                /// argument.
                /// </summary>
                public string T_NumHiddenColumns = @"@Anzahl ausgeblendeter Spalten";
                public string T_NumNewColumns = @"@Anzahl neuer Spalten";
                /// <summary>
                /// Texts for the project-file commands, followed by the texts for saving under an
                /// older program version, writing a .bat start file and creating a .zip archive.
                /// </summary>
                public string T_New = @"@Öffnet ein neues Projekt.";
                public string T_Open = @"@Öffnet ein gespeichertes Projekt.";
                public string T_Save = @"@Speichert das Projekt.";
                public string T_SaveAs = @"@Speichert das Projekt.";
                public string T_ExportForVersion = @"@Speichert das Projekt unter Verwendung einer anderen Programm-Versionsnummer (diese muss niedriger sein als die Aktuelle).";
                /// <summary>
                /// Two compile-time-joined parts separated by \r\n: what the batch file is, and
                /// that it loads and runs the project in command-line mode.
                /// </summary>
                public string T_ExportBatchFile = "@Erzeugt eine Start-Datei (Stapelverarbeitung *.bat) für das aktuell geladene Projekt.\r\n"
                    + "Mit dieser Start-Datei kann das Projekt im Kommandozeilen-Modus geladen und ausgeführt werden.";
                public string T_CreateArchive = @"@Erstellt ein Archiv (.zip), das einen Archivbericht und alle Tabellen des Projekts als csv Datei enthält.";
                public string T_Settings = @"@Die Wartung ermöglicht ihnen z.B. neue Bausteine herunterzuladen, Lizenzen zu installieren oder Proxyeinstellungen zu testen.";
                public string T_LogViewer = @"@Öffnet den Log Viewer, der die Protokolldateien des Programms anzeigt (aktuelle Logs, Log-Archiv oder alle Einträge zusammen).";
                /// <summary>
                /// Describes the overall AI access to the project structure. Each following
                /// T_McpReleaseLevel field describes one extra release level, such as parameter
                /// values, column names, node names, node notes, resource pool, app texts,
                /// statistics or execution.
                /// </summary>
                public string T_McpReleaseProjectStructure
                    = @"@KI-Zugriff auf die Projektstruktur."
                    + "\r\nMit freigegeben werden die eingestellten Parameterwerte, die Spaltennamen, die Bezeichnungen Ihrer Knoten und die Beschreibungen von Bausteinen, die nur in diesem Projekt vorliegen."
                    + "\r\nKennwörter und private Parameter bleiben immer ausgenommen, ebenso Formeltexte und der Quelltext eines Bausteins.";
                public string T_McpReleaseIsOn = @"@Zurzeit freigegeben.";
                public string T_McpReleaseIsOff = @"@Zurzeit nicht freigegeben.";
                /// <summary>
                /// Verbatim first line, then regular parts whose leading \r\n start new lines. The
                /// text says passwords and private parameters stay excluded and that only the
                /// number of columns a formula creates is disclosed.
                /// </summary>
                public string T_McpReleaseLevelParameterValues
                    = @"@Gibt zusätzlich die eingestellten Parameterwerte frei."
                    + "\r\nKennwörter und private Parameter bleiben ausgenommen."
                    + "\r\nVon einer Formel wird nur mitgeteilt, wie viele Spalten sie erzeugt - der Formeltext selbst nie.";
                public string T_McpReleaseLevelColumnNames
                    = @"@Gibt zusätzlich die Spaltennamen frei:"
                    + "\r\ndie Überschriften der Ergebnistabellen und die Spalten in Ihren Spaltenzuordnungen sowie die Spalten, die eine Formel erzeugt, überschreibt und liest.";
                public string T_McpReleaseLevelNodeNames
                    = @"@Gibt zusätzlich die Bezeichnungen frei, die Sie Ihren Knoten gegeben haben."
                    + "\r\nOhne diese Freigabe sieht die KI bei einem Baustein-Knoten immer nur den Namen des Bausteins."
                    + "\r\nGruppenbezeichnungen gehen ohnehin mit.";
                public string T_McpReleaseLevelNodeComments
                    = @"@Gibt zusätzlich den Text der Notizen frei, die Sie an Ihre Knoten geschrieben haben."
                    + "\r\nOhne diese Freigabe erfährt die KI nur, dass eine Notiz vorhanden ist.";
                /// <summary>
                /// Both parts here are verbatim, and the second begins with " - " to continue the
                /// same sentence, so no line break is placed between them.
                /// </summary>
                public string T_McpReleaseLevelResourcePool
                    = @"@Gibt zusätzlich zu den mitgelieferten Testdaten die Namen der Ordner und Dateien in Ihrem Ressourcenpool frei, mit Typ und Größe"
                    + @" - auch solche, die nicht zu diesem Projekt gehören. Pfade gehen nicht hinaus.";
                public string T_McpReleaseLevelAppTexts
                    = @"@Gibt zusätzlich die Beschreibungen und Parameterbezeichnungen von Bausteinen frei, die nur in diesem Projekt vorliegen und hier nicht installiert sind."
                    + "\r\nBei installierten Bausteinen kennt die KI diese Texte ohnehin aus dem Baustein-Katalog."
                    + "\r\nMeldungstexte und der Quelltext eines Bausteins bleiben immer ausgenommen.";
                /// <summary>
                /// The statistics level is the only one the text says lets values taken from cells,
                /// namely minimum and maximum, leave the program. Every single retrieval is
                /// presented to the user.
                /// </summary>
                public string T_McpReleaseLevelStatisticValues
                    = @"@Gibt zusätzlich die Statistikwerte einzelner Spalten frei: Minimum, Maximum, Summe, Durchschnitt, Streuung, Anzahl leerer Felder und Anzahl verschiedener Werte."
                    + "\r\nMinimum und Maximum sind echte Werte aus Zellen"
                    + " - dies ist die einzige Freigabe, bei der aus Zellinhalten gewonnene Werte das Programm verlassen."
                    + "\r\nJeder einzelne Abruf wird Ihnen vorgelegt.";
                /// <summary>
                /// The execution level lets the AI ask for a node or branch to run. Each request is
                /// presented to the user, and in run-through mode confirmation happens per batch.
                /// </summary>
                public string T_McpReleaseLevelExecution
                    = @"@Erlaubt der KI, Sie um die Ausführung eines Knotens oder Zweigs zu bitten."
                    + "\r\nOhne Sie läuft nichts: jede Anfrage wird Ihnen einzeln vorgelegt"
                    + " - im Durchlaufmodus, den Sie eigens einschalten, bestätigen Sie paketweise.";
                /// <summary>
                /// Shown on release levels while the main AI release is off, and when a feature is
                /// not enabled. Neither text has a format item.
                /// </summary>
                public string T_McpReleaseLevelsNeedRelease = @"@Erst verfügbar, wenn die KI-Freigabe eingeschaltet ist.";
                public string T_McpFeatureNotEnabled = @"@Diese Funktion ist aktuell nicht freigeschaltet.";
                /// <summary>
                /// Run-through mode toggle hints for on, off and no coupled client. The "on" text
                /// tells the user that clicking ends the mode at once.
                /// </summary>
                public string T_McpRunThroughOnTooltip
                    = @"@Der KI-Client arbeitet paketweise ohne Einzelfrage. Klicken beendet den Modus sofort.";
                public string T_McpRunThroughOffTooltip
                    = @"@Einschalten: der KI-Client darf eine Anzahl Schritte ohne Einzelfrage ausführen, danach fragt OAX im Chat nach.";
                public string T_McpRunThroughNoClientTooltip = @"@Erst einen KI-Client koppeln.";
                public string T2_McpRunThroughBadgeTooltip = @"@Durchlaufmodus: Schritt {0} von {1}";
                public string T_McpRunThroughBadgeEndHint = @"@Doppelklick beendet den Modus sofort.";
                /// <summary>
                /// Explains the instance identifier an AI client uses to pick this instance among
                /// several open ones. The following field copies that identifier to the clipboard.
                /// </summary>
                public string T_McpInstanceId
                    = @"@Mit dieser Angabe wählt ein KI-Client diese Instanz aus, wenn mehrere geöffnet sind."
                    + "\r\nWird nur gebraucht, wenn er danach fragt.";
                public string T_McpInstanceIdCopy = @"@Kennung in die Zwischenablage kopieren.";
                /// <summary>
                /// PIN hints. The PIN must be given by a client before it receives project data,
                /// lasts for the program's run time and is not stored. The locked text tells the
                /// user to create a new PIN with the arrow symbol.
                /// </summary>
                public string T_McpPin
                    = @"@Diese PIN muss ein KI-Client nennen, bevor er Angaben zum geöffneten Projekt erhält."
                    + "\r\nSie gilt für die Laufzeit des Programms und wird nirgends gespeichert.";
                public string T_McpPinLocked
                    = @"@Zu viele falsche Versuche - es wird keine Verbindung mehr freigeschaltet."
                    + "\r\nMit dem Pfeilsymbol eine neue PIN erzeugen.";
                public string T_McpPinRegenerate = @"@Neue PIN erzeugen. Trennt alle bereits verbundenen KI-Clients.";
                public string T_McpPinCopy
                    = @"@PIN in die Zwischenablage kopieren."
                    + "\r\nSie wird nicht in den Verlauf der Zwischenablage aufgenommen und nicht auf andere Geräte übertragen.";
                /// <summary>
                /// Prompt-field hint saying the five digits are found in the menu of the AI release
                /// button. It needs no argument.
                /// </summary>
                public string T_McpPinPromptField = @"@Die fünf Ziffern stehen im Menü der Schaltfläche KI-Freigabe.";
                /// <summary>
                /// Highlight tooltips for pending AI client requests, one per kind of change. Each
                /// ends with the same sentence saying the marking disappears once the user has
                /// decided.
                /// </summary>
                public string T_McpHighlightInsert = @"@Hier möchte ein KI-Client eine App einfügen. Die Markierung verschwindet, sobald Sie entschieden haben.";
                public string T_McpHighlightInsertBranch = @"@Hier möchte ein KI-Client einen Zweig einfügen. Die Markierung verschwindet, sobald Sie entschieden haben.";
                public string T_McpHighlightSetParameters = @"@Hier möchte ein KI-Client Parameter setzen. Die Markierung verschwindet, sobald Sie entschieden haben.";
                public string T_McpHighlightSetFilter = @"@Hier möchte ein KI-Client einen Filter setzen. Die Markierung verschwindet, sobald Sie entschieden haben.";
                public string T_McpHighlightSetImportMapping = @"@Hier möchte ein KI-Client die Import-Zuordnung ändern. Die Markierung verschwindet, sobald Sie entschieden haben.";
                /// <summary>
                /// Despite the T_ prefix without a digit, this text has one {0}, which is placed
                /// where the thing being changed is named. It must therefore be formatted with one
                /// argument.
                /// </summary>
                public string T_McpHighlightSetColumnMapping
                    = @"@Hier möchte ein KI-Client die {0} ändern. Die Markierung verschwindet, sobald Sie entschieden haben.";
                public string T_McpHighlightRenameNode = @"@Hier möchte ein KI-Client den Bezeichner ändern. Die Markierung verschwindet, sobald Sie entschieden haben.";
                public string T_McpHighlightReadStatistics = @"@Hier möchte ein KI-Client Statistikwerte lesen. Die Markierung verschwindet, sobald Sie entschieden haben.";
                public string T_McpHighlightReadAppSource = @"@Hier möchte ein KI-Client den Quellcode dieser App lesen. Die Markierung verschwindet, sobald Sie entschieden haben.";
                public string T_CustomerLegacyListNoMasterKey = @"@Noch kein Master-Schlüssel geladen.";
                public string T_CustomerLegacyListCopy = @"@Übersicht der Signaturen und Knoten in die Zwischenablage kopieren";
                /// <summary>
                /// Four format items on separate lines: file, GUID, manufacturer and creation
                /// value, in that order. The first line states that the master key is held only
                /// while this dialog is open.
                /// </summary>
                public string T4_CustomerLegacyListMasterKeyLoaded
                    = @"@Master-Schlüssel geprüft und geladen. Er wird nur gehalten, solange dieser Dialog offen ist."
                    + "\r\nDatei: {0}"
                    + "\r\nGUID: {1}"
                    + "\r\nHersteller: {2}"
                    + "\r\nErstellt: {3}";
                /// <summary>
                /// More request highlights for marking an app as checked, running a node or branch,
                /// and the source and target of a copy or move. The From and To fields mark the two
                /// ends of the same request.
                /// </summary>
                public string T_McpHighlightMarkCustomApp = @"@Hier möchte ein KI-Client diese App als geprüft markieren. Die Markierung verschwindet, sobald Sie entschieden haben.";
                public string T_McpHighlightExecute = @"@Hier möchte ein KI-Client diesen Knoten ausführen. Die Markierung verschwindet, sobald Sie entschieden haben.";
                public string T_McpHighlightExecuteBranch = @"@Hier möchte ein KI-Client diesen Zweig ausführen. Die Markierung verschwindet, sobald Sie entschieden haben.";
                public string T_McpHighlightCopyNodeFrom = @"@Diesen Knoten möchte ein KI-Client kopieren. Die Markierung verschwindet, sobald Sie entschieden haben.";
                public string T_McpHighlightCopyNodeTo = @"@Hierhin möchte ein KI-Client die Kopie einfügen. Die Markierung verschwindet, sobald Sie entschieden haben.";
                public string T_McpHighlightMoveNodeFrom = @"@Diesen Knoten möchte ein KI-Client verschieben. Die Markierung verschwindet, sobald Sie entschieden haben.";
                public string T_McpHighlightMoveNodeTo = @"@Hierhin möchte ein KI-Client den Knoten verschieben. Die Markierung verschwindet, sobald Sie entschieden haben.";
                /// <summary>
                /// Run-through highlight that the text says follows the client and ends with the
                /// batch or the mode. The two fields after it mark a running step and a branch
                /// being worked on.
                /// </summary>
                public string T_McpHighlightRunThrough = @"@Hier arbeitet der KI-Client im Durchlaufmodus gerade. Die Markierung folgt ihm und verschwindet, wenn das Paket oder der Modus endet.";
                public string T_HighlightRunningNode = @"@Dieser Schritt wird gerade ausgeführt.";
                public string T_HighlightRunningBranch = @"@In diesem Zweig wird gerade gearbeitet.";
                public string T_MoveWindowHandle = @"@Ziehen, um das Fenster zu verschieben.";
                /// <summary>
                /// Server status texts. DirectOnly and ServiceWaiting take no argument, while the
                /// Registered text below takes a name in {0} and a second value in {1}.
                /// </summary>
                public string T_McpStatusDirectOnly = @"@Der MCP-Server dieser Instanz läuft. KI-Clients verbinden sich direkt.";
                public string T_McpStatusServiceWaiting = @"@Der MCP-Server läuft. Die Anmeldung am Vermittlungsdienst steht noch aus.";
                /// <summary>
                /// The typographic quotes around {0} are ordinary characters in this verbatim
                /// literal and need no escaping.
                /// </summary>
                public string T_McpStatusRegistered = @"@Am Vermittlungsdienst angemeldet als „{0}“ ({1}).";
                /// <summary>
                /// Failure text saying the AI interface takes no more connections and that
                /// restarting openAnalyzerX restores it. It has no format item.
                /// </summary>
                public string T_McpStatusFaulted
                    = @"@Die KI-Schnittstelle ist ausgefallen und nimmt keine Verbindungen mehr an."
                    + "\r\nEin Neustart von openAnalyzerX stellt sie wieder her.";
                public string T_McpStatusNoSessions = @"@Zurzeit liest kein KI-Client mit.";
                public string T_McpStatusSessions = @"@Offene Sitzungen: {0} von höchstens {1}.";
                public string T_McpStatusSessionsViaService = @"@Davon über den Vermittlungsdienst: {0}.";
                public string T_McpOpenLogHint = @"@Doppelklick zeigt das MCP-Protokoll.";
                public string T_McpActivityNone = @"@Noch keine Werkzeugaufrufe.";
                /// <summary>
                /// One {0} for the coupled client. The lines after it say every further client is
                /// rejected while the coupling lasts and that a right-click disconnects it.
                /// </summary>
                public string T1_McpClientCoupled
                    = @"@Ein KI-Client ist mit dieser Instanz gekoppelt: {0}"
                    + "\r\nSolange die Kopplung besteht, wird jeder weitere Client abgewiesen."
                    + "\r\nRechtsklick zum Trennen.";
                public string T_McpActivityTraffic
                    = @"@An KI-Clients ausgegeben: {1} | Aufrufe: {0}"
                    + "\r\nGezählt seit dem Programmstart.";
                /// <summary>
                /// Two format items on the last line, {0} for the client and {1} for the model.
                /// Arguments ("X", "Y") end the tooltip with "Client: X, Modell: Y".
                /// </summary>
                public string T_McpSelectBadge
                    = @"@Ein KI-Client wartet auf die Auswahl einer Instanz."
                    + "\r\nDoppelklick hier, um diese Instanz zu aktivieren."
                    + "\r\nClient: {0}, Modell: {1}";
                /// <summary>
                /// Short words for where a model is hosted: local, cloud or unknown. They read as
                /// values to fill into another text rather than standalone tooltips.
                /// </summary>
                public string T_McpModelHostingLocal = @"@lokal";
                public string T_McpModelHostingCloud = @"@Cloud";
                public string T_McpModelHostingUnknown = @"@unbekannt";
                /// <summary>
                /// Toolbar hints for running a single app or an app with all following apps,
                /// opening OADebugger, refreshing, editing parameters, and copying and pasting apps
                /// through the clipboard.
                /// </summary>
                public string T_Run = @"@Führt den ausgewählten Baustein aus.";
                public string T_RunBranch = @"@Führt den ausgewählten Baustein und alle Folgebausteine aus.";
                public string T_RunDebugger = @"@Startet das Program OADebugger, mit dem das Skript des ausgewählten Bausteins bearbeitet und getestet werden kann.";
                public string T_Refresh = @"@Aktualisieren.";
                public string T_AssignParameters = @"@Öffnet den Editor-Dialog für die Parameter des aktuell gewählten Bausteins oder Knoten.";
                public string T_Copy = @"@Kopiert den ausgewählten Baustein (optional auch alle Folgebausteine) in die Zwischenablage.";
                public string T_Paste = @"@Fügt die in die Zwischenablage kopierten Bausteine unter den ausgewählten Baustein ein.";
                /// <summary>
                /// The snapshot captures the project's structure without results, lasts only while
                /// the project is open and replaces an earlier snapshot after a question. The T1
                /// field below takes the capture time in {0}.
                /// </summary>
                public string T_SnapshotCapture
                    = @"@Hält den aktuellen Aufbau des Projekts fest - ohne Ergebnisse -, um später dorthin zurückkehren zu können. Ein bereits festgehaltener Stand wird nach einer Rückfrage ersetzt."
                    + "\r\nDer Stand gilt nur, solange das Projekt geöffnet ist; er ist keine Sicherungskopie.";
                public string T1_SnapshotCapturedAt = @"@Festgehaltener Stand: {0}";
                public string T_SnapshotNone = @"@Es ist noch kein Stand festgehalten.";
                public string T_SnapshotCaptureEmptyProject = @"@Ein leeres Projekt hat keinen Stand, der festgehalten werden könnte.";
                /// <summary>
                /// Restoring the snapshot discards the current structure and all results that were
                /// not frozen there, after asking the user first. It takes no argument.
                /// </summary>
                public string T_SnapshotRestore
                    = @"@Kehrt zum festgehaltenen Stand zurück. Der aktuelle Aufbau des Projekts und alle Ergebnisse, die dort nicht eingefroren waren, werden verworfen. Vorher erfolgt eine Rückfrage.";
                public string T_ParameterDefine = @"@Öffnet den Parameter Editor für den ausgewählten Baustein.";
                public string T_AssemblyReferences = @"@Öffnet den Namespace Editor für den ausgewählten Baustein.";
                public string T_ExportApp = @"@Exportiert den ausgewählten Baustein als Vorlage.";
                /// <summary>
                /// Regular string whose \r\n splits two conditions. Apps qualify either when their
                /// version is higher than in the download center or when the download center does
                /// not know them yet.
                /// </summary>
                public string T_ExtractAppsTree = "@Extrahiert alle im Projektbaum als Release-Kandidaten markierten Bausteine, deren Version höher ist als die Version im Download-Center,\r\n"
                    + "oder solche Kandidaten, welche im Download-Center noch unbekannt sind.";
                public string T_ImportApp = @"@Importiert eine Baustein-Vorlage.";
                public string T_Colors = @"@Erlaubt das Ändern und Erstellen von Farbpaletten, die an verschidenen Stellen im Program verwendet werden.";
                public string T_ExcelExport = @"@Exportiert die Tabellen des ausgewählten Bausteins direkt nach Excel.";
                public string T_PdfImport = @"@Kopiert eine Tabelle (oder einen Textbereich) von einer Seite aus einem PDF-Dokument in die Zwischenablage zur weiteren Verwendung.";
                public string T_PdfImportEditorInfo = @"@Zeigt Informationen zur aktuell geladenen PDF-Datei an.";
                public string T_PdfImportEditorClearAll = @"@Löscht den markierten Bereich, sowie alle vorhandenen Spalten- und Zeilen-Trenner (Taste [Ctrl+Del]).";
                public string T_PdfImportEditorHoldMarkers = @"@Alle Markierungen (Bereich, Spalten, Zeilen) beim Laden einer neuen Seite zur weiteren Verwendung behalten.";
                /// <summary>
                /// Adds a column separator, with [V] as the key. The new position is either the
                /// width of the previous column or the middle of the free space. The row variant
                /// below uses [H] and heights in the same way.
                /// </summary>
                public string T_PdfImportEditorAddCol = "@Fügt dem markierten Bereich einen neuen Spalten-Trenner hinzu (Taste [V]).\r\n"
                    + "Die Position wird berechnet: Entweder Breite von der vorigen Spalte, oder Mitte des verfügbaren Platzes.";
                public string T_PdfImportEditorAddRow = "@Fügt dem markierten Bereich einen neuen Zeilen-Trenner hinzu (Taste [H]).\r\n"
                    + "Die Position wird berechnet: Entweder Höhe von der vorigen Zeile, oder Mitte des verfügbaren Platzes.";
                public string T_PdfImportEditorRefresh = @"@Aktualisiert die Vorschau der Werte.";
                public string T_PdfImportEditorSaveTemplate = @"@Speichert den aktuell markierten Bereich, sowie alle Zeilen- und Spalten-Trenner in einer Template-Datei.";
                public string T_PdfImportEditorLoadTemplate = @"@Lädt eine Template-Datei und setzt den darin gespeicherten markierten Bereich, sowie die Zeilen- und Spalten-Trenner.";
                public string T_PdfImportEditorNextPage = @"@Nächste Seite laden.";
                public string T_PdfImportEditorPrevPage = @"@Vorige Seite laden.";
                public string T_PdfImportEditorGrayScale = @"@Graustufen-Ansicht verwenden";
                public string T_PdfImportEditorZoomIn = @"@Zoomstufe erhöhen (größer).";
                public string T_PdfImportEditorZoomOut = @"@Zoomstufe verringern (kleiner).";
                /// <summary>
                /// Table and text mode hints for the PDF editor. In text mode the result is text
                /// lines, and the text states that column separators are ignored.
                /// </summary>
                public string T_PdfImportEditorTableMode = "@Tabellenmodus:\r\n"
                    + "Aus dem markierten Bereich soll eine Tabellen-Struktur extrahiert werden.\r\n"
                    + "Zellen werden automatisch ermittelt, oder durch Zeilen- und Spaltentrenner definiert.";
                public string T_PdfImportEditorTextMode = "@Textmodus:\r\n"
                    + "Aus dem markierten Bereich soll ein Textbereich (zB. Absatz) extrahiert werden.\r\n"
                    + "Das Resultat sind in diesem Fall Textzeilen.\r\n"
                    + "Spalten-Trenner werden in diesem Modus ignoriert";
                /// <summary>
                /// The multiline options for table and text mode both state that they matter only
                /// when no row separators are used.
                /// </summary>
                public string T_PdfImportEditorMultiLine = "@Der markierte Bereich enthält eine Tabelle mit Zellen, welche Zeilenumbrüche beinhalten.\r\n"
                    + "Diese Option ist nur relevant, wenn KEINE Zeilentrenner verwendet werden.";
                public string T_PdfImportEditorMultiLineTextmode = "@Zeilenumbrüche werden wie im PDF angezeigt übernommen.\r\n"
                    + "Alternativ wird der markierte Text in eine einzelne Zeile kopiert.\r\n"
                    + "Diese Option ist nur relevant, wenn KEINE Zeilentrenner verwendet werden.";
                /// <summary>
                /// Import copies the preview values to the clipboard as text and closes the form.
                /// The next field is the hint for choosing the PDF file.
                /// </summary>
                public string T_PdfImportEditorImport = @"@Kopiert die Werte aus der Vorschau in die Zwischenablage (als Text) und schließt das Formular.";
                public string T_PdfImportEditorSelect = @"@PDF-Datei auswählen.";
                public string T_ResTableEditor_LastModified = @"@Zuletzt modifiziert (Username, Zeitpunkt)";
                public string T_RemoveAssignment = @"@Entfernt die Zuordnung dieses Parameters.";
                public string T_EditChartDataObject = @"@Diagramm bearbeiten";
                public string T_EditTableLayoutDataObject = @"@Tabellen-Layout bearbeiten";
                public string T_EditLayout = @"@Layout bearbeiten";
                public string T_EditColumnMappingDataObject = @"@Spalten auswählen";
                public string T_OpenFile = @"@Datei oder Verzeichnis auswählen";
                public string T_EditReference = @"@Referenz bearbeiten";
                public string T_EditTransformationScriptDataObject = @"@Skript bearbeiten";
                public string T_ScriptPreview = @"@Skriptvorschau:";
                public string T_UpdateColumnStatsNotPossible = @"@Aktualisierung nicht möglich: Keine Tabellen-Spalte gewählt.";
                /// <summary>
                /// Reset hints for column layout, column order and column width, followed by
                /// resetting the proxy user name and password. None of them takes an argument.
                /// </summary>
                public string T_ResetColumns = @"@Die Layout-Informationen (Name, Farbe, Format, Sichtbarkeit) aller Spalten zurücksetzen.";
                public string T_ResetOrder = @"@Die Spalten-Reihenfolge auf die ursprüngliche Sortierung zurücksetzen.";
                public string T_ResetWidth = @"@Die Spalten-Breite auf die ursprünglichen Werte zurücksetzen.";
                public string T_ResetProxyCredentials = @"@Proxy-Benutzername und -Passwort zurücksetzen.";
            }
        }
    }
}
