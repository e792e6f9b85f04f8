/*
 * Holds default German user-interface texts as public string fields, grouped into nested classes
 * by kind: item labels, property display names and property descriptions. Nothing here computes
 * anything. Each text is a field initializer that runs when its containing object is constructed,
 * and C_AllItemProperties and C_AllProperties create their child objects in their own
 * initializers, so building one of them yields a fully populated tree of texts. Every literal
 * starts with "@", and that character is part of the stored value. Several values are composite
 * format strings with numbered placeholders, and they must be formatted with matching arguments in
 * the right order.
 */
namespace OAAppFrame.Handlers {

    public partial class LanguageHandler {

        public partial class C_AllText {

            /// <summary>
            /// Groups labels for item properties. Its only populated member is ItemNames, which is
            /// filled in as soon as an instance is built, so no separate initialization call is
            /// needed.
            /// </summary>
            public class C_AllItemProperties {

                /// <summary>
                /// Created by a field initializer, so each C_AllItemProperties instance owns its
                /// own C_ItemNames object. Because the field is not readonly, the whole object can
                /// be replaced after construction, and code still holding the old reference would
                /// keep seeing the old texts.
                /// </summary>
                public C_ItemNames ItemNames = new C_ItemNames();

                /// <summary>
                /// Short labels for item values. Both are plain instance fields, so the literals
                /// are only starting values and can be overwritten per instance without affecting
                /// other instances.
                /// </summary>
                public class C_ItemNames {
                    public string T_RecordCount = "@Anzahl Datensätze";
                    public string T_Duration = "@Laufzeit";
                }

                public class C_GroupNames {
                }
            }

            /// <summary>
            /// Bundles the display names and descriptions shown for properties. Both child objects
            /// exist right after construction, so a caller can read DisplayName.T_Name or
            /// Description.T_Language without a null check, unless one of the fields was later set
            /// to null.
            /// </summary>
            public class C_AllProperties {

                public C_Description Description = new C_Description();

                public C_DisplayName DisplayName = new C_DisplayName();

                public class C_Category {
                }

                /// <summary>
                /// Holds one caption per property. Several field names here also occur in
                /// C_Description, where the same name holds a longer text, for example
                /// T_OverrideEnableWebfeatures. The two classes are independent, so renaming or
                /// changing a field in one does not touch its namesake in the other.
                /// </summary>
                public class C_DisplayName {
                    public string T_Misc = "@Sonstiges";
                    public string T_Language = "@Sprache";
                    public string T_TableSearch = "@Suche (Tabellen-Ergebnisse)";
                    public string T_SystemSettingsOverride_Web = "@Benutzerdefinierte Web-Features";
                    public string T_SystemSettingsOverride_ProjectDir = "@Benutzerdefiniertes Projekt-Verzeichnis";
                    public string T_SystemSettingsOverride_CustomDB = "@Benutzerdefiniertes Datenbank-Verzeichnis";
                    public string T_SystemSettingsOverride = "@System-Config Variablen überschreiben";
                    public string T_EnableSystemSettingsOverride = "@Benutzer-Einstellungen anwenden";
                    public string T_OverrideEnableCustomDatabaseRoot = "@Benutzerdefiniertes Datenbank-Verzeichnis verwenden";
                    public string T_OverrideEnableInitialProjectRoot = "@Benutzerdefiniertes Initialverzeichnis für Projekte verwenden";
                    public string T_OverrideEnableWebfeatures = "@Web-Features aktivieren";
                    public string T_OverrideAutoInstallAppsOnStartup = "@Neue Bausteine bei Programmstart automatisch installieren";
                    public string T_OverrideAutoUpdateAppsOnStartup = "@Bausteine bei Programmstart automatisch aktualisieren";
                    public string T_OverrideCustomDatabaseRootDir = "@Pfad: Benutzerdefiniertes Datenbank-Verzeichnis";
                    public string T_OverrideInitialProjectRootDir = "@Pfad: Initialverzeichnis für Projekte";
                    /// <summary>
                    /// Captions for the two numeric search settings. Their longer explanations in
                    /// C_Description are format strings that expect the allowed minimum and
                    /// maximum, while these captions take no arguments.
                    /// </summary>
                    public string T_TableSearchMaxDataRows = "@Max. Anzahl durchsuchbarer Zeilen";
                    public string T_TableSearchFetchRowPageSize = "@Paketgröße für das Laden von weiteren Daten (Anzahl Zeilen)";
                    public string T_Name = "@Name";
                    public string T_ID = "@ID";
                    public string T_TemplateName = "@Template Name (DEV)";
                    public string T_TemplateLanguageID = "@Template Sprach-ID";
                    public string T_LocalID = "@Lokale ID";
                    public string T_VersionNr = "@Versionsnummer";
                    public string T_Description = "@Beschreibung";
                    public string T_Groups = "@Gruppen";
                    public string T_CurrDisplayName = "@Anzeigename";
                    public string T_FileFilter = "@Dateifilter";
                    /// <summary>
                    /// The three version captions are plain labels with no placeholders, so they
                    /// can be shown without formatting.
                    /// </summary>
                    public string T_SettingsVersion = "@Version";
                    public string T_SettingsMajorVersion = "@Major Version";
                    public string T_SettingsMinorVersion = "@Minor Version";
                    public string T_SettingsVersionDescription = "@Versionsbeschreibung";
                    public string T_SettingsMinRequiredApplicationVersion = "@Minimal benötigte Programmversion";
                    public string T_OSCompatibility = "@OS Kompatibilität";
                    public string T_GenericUpdatePattern = "@Generic Update Pattern";
                    public string T_AppRuntimeCultureInfoName = "@Sprachkultur (App Runtime)";
                    public string T_ProjectCultureInfoName = "@Sprachkultur (Projekt)";
                    public string T_ProjectWorkingDirectory = "@Arbeitsverzeichnis (Projekt CWD)";
                    public string T_CreatedUnderProgramVersion = "@Erzeugt/Gespeichert mit Programmversion";
                    public string T_ProjectDatabasePath = "@Projekt-Datenbank Pfad";
                    public string T_ProjectFilePath = "@Projektdatei Pfad";
                    public string T_MinimalProgramVersionRequired = "@Benötigte Programmversion (Ausführung)";
                    public string T_LastSaveUserName = "@Zuletzt gespeichert von";
                    public string T_LastSaveDateTime = "@Zeitpunkt letzte Speicherung";
                    public string T_TemplateLicenseVendorCompanyName = "@Hersteller";
                    public string T_Keywords = "@Schlagworte";
                    public string T_LocalizationLanguageIDs = "@Lokalisierung (Sprachen)";
                    public string T_LocalizationComplete = "@Lokalisierung vollständig?";
                    public string T_TutorialUrl = "@Video Tutorial";
                    public string T_Text = "@Text";
                    public string T_ProgressSteps = "@Anzahl Arbeitsschritte";
                    public string T_ElementDescription = "@Elementbeschreibung";
                    public string T_Optional = "@Optional";
                    public string T_MaxValues = "@Max. Anzahl an zugeordneten Werten";
                    public string T_CanBeReferenced = "@kann Referenz sein";
                    public string T_MustBeReferenced = "@muss Referenz sein";
                    public string T_ListItemsMustBeReferenced = "@muss Referenz sein (Listen Einträge)";
                    public string T_MinColumns = "@Min. Spalten auswählbar";
                    public string T_MaxColumns = "@Max. Spalten auswählbar";
                    public string T_CanFilter = "@kann Filtern";
                    public string T_CanAggregate = "@kann Aggregieren";
                    public string T_CanSort = "@kann Sortieren";
                    public string T_IsImportMapping = "@Ist Import Mapping";
                    public string T_FileMustExist = "@Datei muss existieren";
                    public string T_FolderOnly = "@Verzeichnis auswählen";
                    public string T_ValueList = "@Auswahlliste";
                    public string T_ValueListOnly = "@Nur Werte aus Auswahlliste erlauben";
                    public string T_ValueListFunction = "@Funktionsname der Listenfunktion";
                    public string T_DataType = "@Datentyp";
                    public string T_AllowDecimal = "@Kommazahlen erlauben";
                    public string T_EditorFormatMask = "@Formatierungsmaske für Editor";
                    public string T_DefaultValue = "@Standard Wert";
                    public string T_OptionalValue = "@optionaler Wert";
                    public string T_DefaultLayout = "@Standard Layout";
                    public string T_AssignmentHelper = "@Zuordnungshilfe";
                    public string T_UseDefaultValue = "@Standard Wert verwenden";
                    public string T_UseAssignmentHistory = "@Zuordnungs Historie verwenden";
                    public string T_UseContextValue = "@Kontextbezogenen Zuordnung verwenden";
                    public string T_Private = "@Privat";
                    public string T_Confidential = "@Vertraulich";
                    public string T_PlausibilityFunction = "@Plausibilisierungs-Funktion";
                    public string T_LicenseBinding = "@Lizenzbindung";
                    public string T_Signature = "@Signatur";
                    public string T_LastExecuted = "@Zuletzt ausgeführt";
                    public string T_LastExecutedBy = "@Zuletzt ausgeführt von";
                    public string T_Patterns = "@Syntax Patterns";
                    public string T_CodeSnippet = "@Code Snippets";
                    public string T_Path = "@Pfad";
                    public string T_Criteria = "@Kriterien";
                    /// <summary>
                    /// The single placeholder {0} sits inside literal single quotes, and after the
                    /// "@" the text begins with a space, so it reads as a suffix. Formatting it
                    /// with "Wert" gives "@ (Parameter 'Wert')".
                    /// </summary>
                    public string T1_CriteriaParameterSuffix = "@ (Parameter '{0}')";
                    /// <summary>
                    /// The FiltercriteriaExport texts down to
                    /// T_FiltercriteriaExportHtmlResultTableRowCount contain no braces, so they can
                    /// be used directly without string formatting.
                    /// </summary>
                    public string T_FiltercriteriaExportInitName = "@FilterkriterienReport";
                    public string T_FiltercriteriaExportTimeStamp = "@Zeitstempel";
                    public string T_FiltercriteriaExportAppId = "@App-ID";
                    /// <summary>
                    /// Holds the same value as T_SettingsVersion, and
                    /// T_FiltercriteriaExportHtmlResultTableName below matches T_Name. These are
                    /// separate fields, so editing one leaves its duplicate unchanged.
                    /// </summary>
                    public string T_FiltercriteriaExportAppVersion = "@Version";
                    public string T_FiltercriteriaExportHtmlBodyTitle = "@Filterkriterien Report";
                    public string T_FiltercriteriaExportHtmlCriteria = "@Filterkriterien";
                    public string T_FiltercriteriaExportHtmlResultTile = "@Ergebnisse (Tabellen)";
                    public string T_FiltercriteriaExportHtmlResultTableName = "@Name";
                    public string T_FiltercriteriaExportHtmlResultTableRowCount = "@Anzahl Zeilen";
                    /// <summary>
                    /// Takes four arguments, {0} through {3}: project name, version number, project
                    /// path and timestamp, in that order. String.Format throws FormatException if
                    /// fewer are supplied. With "P", "2", "C:\x" and "12:00" the result has seven
                    /// lines: the title, a blank line, "Projektname: P", another blank line, then
                    /// the version, path and timestamp lines. The blank lines come from the doubled
                    /// \r\n pairs.
                    /// </summary>
                    public string T3_ExportFilterCriteriaTxtHeader = "@Filterkriterien Report\r\n\r\nProjektname: {0}\r\n\r\nVersionsnummer: {1}\r\nProjektpfad: {2}\r\nZeitstempel: {3}";
                    public string T1_ExportFilterCriteriaTxtPath = "@Pfad: {0}";
                    /// <summary>
                    /// Contains no placeholder and no colon, unlike
                    /// T_ExportFilterCriteriaTxtResults on the next line, so any punctuation after
                    /// this heading has to come from the caller.
                    /// </summary>
                    public string T_ExportFilterCriteriaTxtCriteria = "@Filterkriterien";
                    public string T_ExportFilterCriteriaTxtResults = "@Ergebnisse:";
                    public string T2_ExportFilterCriteriaTxtResult = "@Tabelle '{0}' = {1} Zeilen";
                }

                /// <summary>
                /// Longer help texts for properties. Some span several lines through embedded \r\n,
                /// and the two T2_ entries are format strings. Any text passed to String.Format
                /// must have its literal braces doubled, while texts shown unformatted need no
                /// escaping.
                /// </summary>
                public class C_Description {
                    public string T_OverrideAutoUpdateAppsOnStartup = "@Wenn Sie diese Option aktivieren, wird der openAnalyzerX beim Start versuchen, verfügbare Baustein-Updates herunterzuladen und zu installieren.";
                    public string T_OverrideAutoInstallAppsOnStartup = "@Wenn Sie diese Option aktivieren, wird der openAnalyzerX beim Start versuchen, neue Bausteine automatisch herunterzuladen und zu installieren.";
                    /// <summary>
                    /// The names in angle brackets are plain characters inside the string that name
                    /// System-Config entries. The \r\n splits the help into two lines, the override
                    /// rule and then what the setting controls.
                    /// </summary>
                    public string T_OverrideEnableWebfeatures = "@Wenn Sie diese Option aktivieren, wird die Einstellung <EnableWebfeatures> aus der System-Config überschrieben.\r\nDie Einstellung <EnableWebfeatures> steuert, ob der openAnalyzerX Online-Features wie zB. das Download-Center für Updates vewenden darf.";
                    public string T_OverrideInitialProjectRootDir = "@Hier können Sie ein Verzeichnis festlegen, welches beim Laden eines neuen openAnalyzerX Projekts für die Dateiauswahl geöffnet werden soll.\r\nWenn Sie hier kein Verzeichnis angeben, wird das <InitialProjectRootDir> aus der System-Config verwendet.";
                    public string T_OverrideEnableInitialProjectRoot = "@Wenn Sie diese Option aktivieren, wird beim Laden eines neuen openAnalyzerX Projekts immer das unten definierte Verzeichnis geöffnet für die Dateiauswahl.";
                    /// <summary>
                    /// This is the longest description, with three \r\n-separated lines. It has no
                    /// placeholders, so it is used as is.
                    /// </summary>
                    public string T_OverrideCustomDatabaseRootDir = "@Hier können Sie ein Verzeichnis festlegen, welches für die Datenbank-Verzeichnisse der geöffneten openAnalyzerX Projekte verwendet werden soll.\r\nBitte beachten Sie bzgl. freiem Speicherplatz, dass für manche openAnalyzerX Projekte große Datenmengen bei der Ausführung anfallen können.\r\nWenn Sie hier kein Verzeichnis angeben, wird das <CustomDatabaseRootDir> aus der System-Config verwendet.";
                    /// <summary>
                    /// Describes the effect of the option only. Nothing in this class reads the
                    /// option or decides where database directories go.
                    /// </summary>
                    public string T_OverrideEnableCustomDatabaseRoot = "@Wenn Sie diese Option aktivieren, werden die Datenbank-Verzeichnisse für geöffnete openAnalyzerX Projekte NICHT neben der Projektdatei angelegt.\r\nNutzen Sie diesen Option, wenn Ihre Projekte zB. auf einem Netzlaufwerk gespeichert sind und Sie für die Datenbank-Verzeichnisse ein (schnelleres) lokales Laufwerk nutzen möchten.\r\nHierdurch können Sie die Performance bei der Projekt-Ausführung erheblich steigern.";
                    /// <summary>
                    /// Refers to the check box whose caption is
                    /// DisplayName.T_EnableSystemSettingsOverride. The description and the caption
                    /// live in different classes and are looked up separately.
                    /// </summary>
                    public string T_EnableSystemSettingsOverride = "@Diese Checkbox steuert, ob vorhandene System-Config Variablen generell mit den unten aufgeführten Werten aus der User-Config überschrieben werden.";
                    /// <summary>
                    /// Expects two arguments, the minimum first and the maximum second. {0:N0} and
                    /// {1:N0} format them with group separators and no decimals, according to the
                    /// culture used for formatting. 100000 becomes "100.000" under de-DE and
                    /// "100,000" under en-US. Passing the bounds in swapped order produces
                    /// misleading text without any error.
                    /// </summary>
                    public string T2_TableSearchMaxDataRows = "@Dieser Wert N definiert, wieviele Zeilen einer Ergebnis-Tabelle über die Suchfunktion (CTRL+F) durchsucht werden dürfen.\r\nDas Suchen und das Markieren der Treffer wird auf die ersten N Zeilen der Tabelle eingegrenzt.\r\nMinimalwert: {0:N0}, Maximalwert: {1:N0}";
                    /// <summary>
                    /// Uses the same two-argument minimum/maximum contract and N0 formatting as
                    /// T2_TableSearchMaxDataRows. The first \r\n-separated line explains the value,
                    /// and the second lists the bounds.
                    /// </summary>
                    public string T2_TableSearchFetchRowPageSize = "@Dieser Wert N definiert, wieviele Datenzeilen einer Ergebnis-Tabelle als nächstes Datenpaket nachgeladen werden dürfen, wenn für die Suchfunktion (CTRL+F) weitere Zeilen geladen werden müssen.\r\nMinimalwert: {0:N0}, Maximalwert: {1:N0}";
                    public string T_Language = "@Bitte wählen Sie hier eine Sprache für die openAnalyzerX Oberfläche aus.";
                    /// <summary>
                    /// The uniqueness rule exists only as user-facing wording. Nothing in this
                    /// class checks parameter names.
                    /// </summary>
                    public string T_ParameterName = "@Name des Parameters. Parameternamen müssen eindeutig sein!";
                    public string T_ParameterText = "@Geben Sie den Text ein, der bei der Parameterzuordnung angezeigt werden soll. Ist kein Text vorhanden wird der Parametername angezeigt";
                    public string T_ParameterDescription = "@Geben Sie die Beschreibung des Parameters an";
                    public string T_ParameterElementDescription = "@Geben Sie die Beschreibung der Array Elemente an. nur nötig wenn der Parameter mehrere Assignments unterstützt";
                    public string T_ParameterIsOptional = "@Geben Sie an ob dem Parameter ein Wert zugeordnet werden muss";
                    public string T_ParameterMaxAssignments = "@Geben Sie an, wieviele Werte dem Parameter maximal zugeordnet werden dürfen";
                    public string T_ParameterCanReference = "@Kann dieser Parameter durch referenzieren eines Wertes zugewiesen werden?";
                    public string T_ParameterMustReference = "@Muss dieser Parameter durch referenzieren eines Wertes zugewiesen werden?";
                    public string T_ParameterIsPrivate = "@Soll dieser Parameter dem Anwender im Zuordnungsdialog verborgen bleiben? Sichtbar bleibt er dann nur im Entwicklermodus.";
                    /// <summary>
                    /// This is descriptive text only. Which values are withheld from other clients
                    /// is not decided by anything here.
                    /// </summary>
                    public string T_ParameterIsSensible = "@Der Wert dieses Parameters wird an KI-Clients weder herausgegeben noch von ihnen gesetzt. Für Kennwörter gilt das ohnehin. Hier zu setzen bei Texten, die Pfade, Adressen oder Verbindungsangaben aufnehmen.";
                    public string T_ParameterListItemsMustBeReferenced = "@Müssen die Listen-Elemente dieses Parameters durch referenzieren eines Wertes zugewiesen werden?";
                    public string T_ParameterMinColumns = "@Geben Sie an, wie viele Spalten mindestens ausgewählt werden müssen";
                    public string T_ParameterMaxColumns = "@Geben Sie an, wie viele Spalten maximal ausgewählt werden können";
                    public string T_ParameterCanFilter = "@Geben Sie an, ob Sie Filtereintellungen für Tabellenspalten angeben wollen";
                    public string T_ParameterCanAggregate = "@Geben Sie an, ob Sie Aggregateinstellungen für Tabellenspalten angeben wollen";
                    public string T_ParameterIsImportMapping = "@Wird dieses Spaltenmapping für den Import einer Tabelle verwendet";
                    public string T_ParameterFileMustExist = "@Geben Sie an, ob die Datei existieren muss. Wenn es sich bei der angegebenen Datei um eine Ausgabe des Bausteins handelt muss sie z.B. nicht existieren";
                    /// <summary>
                    /// The example filter inside the text uses the description|pattern form and
                    /// sits within single quotes as plain characters. The string has no braces, so
                    /// it needs no formatting.
                    /// </summary>
                    public string T_ParameterFileFilter = "@Geben Sie Filter für Dateiendungen an. Beispiel für Filter auf Textdateien 'Textdatei|*.txt'. Wird kein Filter angegeben können alle Dateien ausgewählt werden";
                    public string T_ParameterFolderOnly = "@Wählen Sie aus, ob ein ganzes Verzeichnis statt einer Datei ausgewählt werden soll.";
                    /// <summary>
                    /// The ';' separator is only stated to the user. Splitting the entered values
                    /// happens outside this class.
                    /// </summary>
                    public string T_ParameterValueList = "@Geben Sie Werte durch ';' getrennt an, die bei der Parameterzuordnung zu Verfügung stehen sollen";
                    public string T_ParameterValueListOnly = "@Sollen nur die Werte aus der Auswahlliste bei der Parameterzuordnung erlaubt sein?";
                    public string T_ParameterValueFunction = "@Geben Sie optional einen Namen einer Funktion im Baustein Skript an, dass eine Liste an Werten zurückgibt";
                    public string T_ParameterColumnType = "@Welche Spaltenarten dürfen ausgewählt werden?";
                    public string T_ParameterDefaultValue = "@Vorbelegung des Wertes nach dem Zuordnen";
                    public string T_ParameterOptionalValue = "@Der Wert den dieser Parameter annehmen soll wenn er optional ist und nicht zugeordnet wurde";
                    public string T_ParameterUseDefaultValue = "@Für diesen Parameter Standardwerte aktivieren. Den Standardwert können Sie selbst bestimmen. Bei Spaltenmappings ist der Standard Wert die erste Ergebnistabelle des vorherigen Bausteins";
                    public string T_ParameterUseAssignmentHistory = "@Für diesen Parameter die Zuordnugshistorie aktivieren";
                    public string T_ParameterUseContextValue = "@Dieser Parameter kann durch Werte vorbelegt werden, wenn der Baustein über das Kontextmenü auf einer Ergebnistabelle eingefügt wurde";
                    public string T_ParameterPlausibilityFunction = "@Geben Sie einen Funkton aus dem Baustein Skript an, die den eingegebenen Parameter-Wert auf seine Plausibilität überprüft";
                    public string T_ParameterAllowDecimal = "@Sind Kommazahlen erlaubt?";
                    /// <summary>
                    /// Mentions format masks only as help text. No mask is stored or applied by
                    /// this field.
                    /// </summary>
                    public string T_ParameterEditorFormatMask = "@Hier können Sie eine Formatmaske für numerische Werte eintragen, welche dann im Editor während der Eingabe die Zahlenwerte für die Anzeige formatiert (zB. Anzahl Nachkommastellen, Tausender-Trennzeichen, etc.).";
                    public string T_ParameterPatterns = "@Definieren Sie hier Regex Patterns und Syntax Styles für das Syntax Highlighting im Editor.";
                    /// <summary>
                    /// The single quotes around 'DisplayValue' and 'Value' are literal characters,
                    /// and the \r\n divides the help into two lines. The text has no placeholders,
                    /// so it is displayed without formatting.
                    /// </summary>
                    public string T_CodeSnippet = "@Definieren Sie hier Code-Beispiele für die Funktionen in der Auswahlliste. 'DisplayValue' enthält den gewünschten Inhalt.\r\n'Value' muss dann einem 'Value' aus der Funktions-Auswahlliste entsprechen, damit der Inhalt einer Funktion zugeordnet werden kann.";
                }
            }
        }
    }
}
