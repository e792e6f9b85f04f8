/*
 * Holds the application's user-interface texts as a tree of nested classes whose public string
 * fields carry the default texts, and gives reflection-based access to that tree. GetValueByString
 * resolves a dot-separated field path under AllText and falls back to a "NoKey:" marker string
 * when the path can't be resolved. RegexSearchAllEntries walks every public instance field
 * downward from the handler and collects the paths of the string fields that match a pattern.
 * DoSubstitutionsAllEntriesRecursive makes the same walk but rewrites every string field in place,
 * replacing the "{_AT_}" token with "@". Both walkers keep a reference-identity visited set, so
 * each object is processed at most once, even when it is shared or part of a cycle.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace OAAppFrame.Handlers
{
    public partial class LanguageHandler
    {
        #region -- vars --
        /// <summary>
        /// Root of the text tree. GetValueByString resolves paths relative to this object, so a key
        /// such as "Dialogs.T_ApplicationName" starts at one of its fields. As a public field
        /// without XmlIgnore, it is included by XmlSerializer and reached by both reflection
        /// walkers.
        /// </summary>
        public C_AllText AllText = new();
        private const string _patternAtSign = "{_AT_}";
        /// <summary>
        /// Trimmed, lower-case code of the current language. It stays null until LoadedLanguage is
        /// first set to a non-blank value.
        /// </summary>
        private string _loadedLanguage;
        /// <summary>
        /// Kept sorted, with duplicates collapsed by the default string comparer.
        /// AvailableLanguages hands out this same instance.
        /// </summary>
        private SortedSet<string> _availableLanguages = new();
        private const string _defaultLanguage = "de";
        #endregion

        #region -- properties --
        /// <summary>
        /// XmlIgnore keeps this property out of XmlSerializer output, so only fields such as
        /// AllText carry serialized data.
        /// </summary>
        [XmlIgnore]
        public string DefaultLanguage
        {
            get { return _defaultLanguage; }
        }

        [XmlIgnore]
        public string LoadedLanguage
        {
            get { return _loadedLanguage; }

            set
            {
                // Blank or null input is ignored and the previous value is kept. Otherwise the
                // value is normalized first, so " EN " is stored as "en", and "De" is a no-op when
                // "de" is already loaded.
                if (!string.IsNullOrWhiteSpace(value) && !string.Equals(_loadedLanguage, value.Trim().ToLower()))
                {
                    _loadedLanguage = value.Trim().ToLower();
                }
            }
        }

        /// <summary>
        /// Returns the live set rather than a copy, so callers that add to it change the handler's
        /// state directly.
        /// </summary>
        [XmlIgnore]
        public SortedSet<string> AvailableLanguages
        {
            get { return _availableLanguages; }
        }
        #endregion

        #region -- methods --
        /// <summary>
        /// Resolves a path one segment per call. Strings.InStr is 1-based and returns 0 when there
        /// is no match, and Mid is 1-based as well. For "Messages.Questions.T_SaveChanges", InStr
        /// finds the dot at 9, Mid(s,1,8) gives "Messages", that field's value becomes poObject,
        /// and the call recurses on "Questions.T_SaveChanges".
        /// </summary>
        private object? _GetValueByString(object poObject, string KeyNameSpace)
        {
            object? Result = null;

            var asSearch = KeyNameSpace.Trim();

            // A positive position means at least one more segment follows the current one.
            if (Strings.InStr(asSearch, ".", CompareMethod.Binary) > 0)
            {
                //search for the next delimiter

                asSearch = Strings.Mid(asSearch, 1, Strings.InStr(asSearch, ".", CompareMethod.Binary) - 1);
                // GetField(string) finds only public fields by exact, case-sensitive name, so
                // properties and misspelled segments don't match and Result stays null.
                if (poObject.GetType().GetField(asSearch) != null)
                {
                    //gefunden
                    var fieldValue = poObject.GetType().InvokeMember(asSearch, BindingFlags.GetField, null, poObject, null);
                    // The remainder is cut from KeyNameSpace, while the head was cut from the
                    // trimmed asSearch. Each Mid uses the InStr of the same string it cuts, so
                    // spaces removed by Trim don't shift the cut, and the next call trims the
                    // remainder again.
                    Result = _GetValueByString(fieldValue, Strings.Mid(KeyNameSpace, Strings.InStr(KeyNameSpace, ".", CompareMethod.Binary) + 1));
                }
            }
            else
            {
                // Last segment: the field value is returned as it is, which can be a group object
                // rather than a string when the path stops at a group.
                if(poObject.GetType().GetField(asSearch) != null)
                {
                    Result = poObject.GetType().InvokeMember(asSearch, BindingFlags.GetField, null, poObject, null);
                }
            }

            // Null when any segment names no field, or when the final field itself holds null.
            return Result;
        }

        /// <summary>
        /// Never returns null: an unresolved key comes back as "NoKey:" plus the key, e.g.
        /// "NoKey:Dialogs.T_Missing". The result is typed object because a path that ends at a
        /// group returns that group instance.
        /// </summary>
        public object? GetValueByString(string KeyNameSpace)
        {
            var Result = _GetValueByString(AllText, KeyNameSpace);
            if(Result == null)
            {
                Result = "NoKey:" + KeyNameSpace;
            }
            return Result;
        }

        /// <summary>
        /// Adds matching paths to resultPathes and keeps the entries already there, so repeated
        /// calls build a union. Paths start with the handler's type name, e.g.
        /// "LanguageHandler.AllText.Dialogs.T_TextDialog"; GetValueByString starts below AllText,
        /// so the first two segments must be removed before a found path can be looked up.
        /// </summary>
        public void RegexSearchAllEntries(Regex rxLookfor, ref SortedSet<string> resultPathes)
        {
            // A null pattern returns at once and leaves resultPathes untouched, even if it is
            // null.
            if (rxLookfor == null)
            {
                return;
            }

            // Because resultPathes is passed by ref, a new set created here is visible to the
            // caller.
            if (resultPathes == null)
            {
                resultPathes = new SortedSet<string>();
            }

            // Starting at this rather than AllText is why every path carries the
            // "LanguageHandler.AllText" prefix.
            RegexSearchAllEntriesRecursive(this, rxLookfor, ref resultPathes);
        }

        /// <summary>
        /// Recursive worker for RegexSearchAllEntries. currentPath is the dotted path of obj, and
        /// visited is shared down the whole walk.
        /// </summary>
        void RegexSearchAllEntriesRecursive(object? obj, Regex rxLookfor, ref SortedSet<string> resultPathes, string currentPath = "", HashSet<object>? visited = null)
        {
            if (obj == null)
            {
                return;
            }

            if (rxLookfor == null)
            {
                return;
            }

            if (visited == null)
            {
                // ReferenceEqualityComparer compares identity, so two distinct group objects that
                // compare equal through an overridden Equals are still both searched.
                visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
            }

            if (resultPathes == null)
            {
                resultPathes = new SortedSet<string>();
            }

            // Add returns false for an object seen before, which stops cycles and reports a shared
            // instance only under the first path that reached it.
            if (!visited.Add(obj))
            {
                return;
            }

            Type type = obj.GetType();

            if (string.IsNullOrEmpty(currentPath))
            {
                // Only the root gets its type name here; nested calls receive the full fieldPath
                // from their parent.
                currentPath = type.Name;
            }

            //Felder durchsuchen
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Built before the type check, so string and group fields share the same dotted
                // format.
                string fieldPath = currentPath + "." + field.Name;
                object? value = field.GetValue(obj);

                // Only fields declared exactly as string are matched against the pattern.
                if (field.FieldType == typeof(string))
                {
                    // IsMatch finds the pattern anywhere in the text unless the pattern itself is
                    // anchored, so "Datei" matches every message that contains that word.
                    if (rxLookfor.IsMatch((string?)field.GetValue(obj)))
                    {
                        resultPathes.Add(fieldPath);
                    }
                }
                else if (value != null && (field.FieldType.IsClass))
                {
                    // Descends only into non-null reference-type fields. Value-type fields,
                    // properties and non-public fields are never searched.
                    RegexSearchAllEntriesRecursive(value, rxLookfor, ref resultPathes, fieldPath, visited);
                }
            }
        }

        /// <summary>
        /// Builds a one-entry map from "{_AT_}" to "@" and applies it to the whole tree, starting
        /// at the handler.
        /// </summary>
        public void DoSubstitutionsAllEntriesRecursive()
        {
            Dictionary<string, string> substitutions = new Dictionary<string, string>();
            substitutions.TryAdd(_patternAtSign, "@");
            DoSubstitutionsAllEntriesRecursive(this, substitutions);
        }

        /// <summary>
        /// Recursive worker. The same dictionary and visited set are passed down unchanged.
        /// </summary>
        void DoSubstitutionsAllEntriesRecursive(object? obj, Dictionary<string, string> substitutions, HashSet<object>? visited = null)
        {
            if (obj == null)
            {
                return;
            }

            // A null or empty map returns before any field is touched, so no string is rewritten.
            if (substitutions == null || substitutions.Count == 0)
            {
                return;
            }

            if (visited == null)
            {
                visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
            }

            // Reference identity again: a group reachable by two paths is rewritten only once.
            if (!visited.Add(obj))
            {
                return;
            }

            Type type = obj.GetType();

            //Felder durchsuchen
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object? value = field.GetValue(obj);

                if (field.FieldType == typeof(string))
                {
                    string? sValue = (string?)field.GetValue(obj);

                    // Blank strings skip replacement, but they still reach the SetValue below
                    // unchanged.
                    if (!string.IsNullOrWhiteSpace(sValue))
                    {
                        // Keys are applied one after another to the running result, so text
                        // produced by one replacement can be matched by a later key. The order
                        // follows the dictionary's enumeration.
                        foreach (var key in substitutions.Keys)
                        {
                            if (!string.IsNullOrWhiteSpace(key))
                            {
                                if (sValue.Contains(key))
                                {
                                    // An empty or null replacement removes every occurrence of the
                                    // key.
                                    if (string.IsNullOrEmpty(substitutions[key]))
                                    {
                                        sValue = sValue.Replace(key, string.Empty);
                                    }
                                    else
                                    {
                                        sValue = sValue.Replace(key, substitutions[key]);
                                    }
                                }
                            }
                        }
                    }
                    // Every string field is written back, changed or not. With the default map a
                    // second run changes nothing, because "@" contains no "{_AT_}".
                    field.SetValue(obj, sValue);
                }
                else if (value != null && (field.FieldType.IsClass))
                {
                    // Descends into non-null reference-type fields, which is how all nested groups
                    // under AllText are reached.
                    DoSubstitutionsAllEntriesRecursive(value, substitutions, visited);
                }
            }
        }
        #endregion


        public partial class C_AllText
        {
            /// <summary>
            /// Each group is created by its initializer, so a fresh tree can be navigated without
            /// null segments. These field names are the first segment of every GetValueByString
            /// key, e.g. "Messages.Questions.T_SaveChanges".
            /// </summary>
            public C_Descriptions Descriptions = new();
            public C_ToolTips ToolTips = new();
            public C_AllProperties Properties = new();
            public C_AllItemProperties ItemProperties = new();
            public C_AllMessages Messages = new();
            public C_AllLabels Labels = new();
            public C_Dialogs Dialogs = new();

            /// <summary>
            /// Dialog titles, looked up as "Dialogs.&lt;FieldName&gt;". Each default value begins
            /// with a literal "@", which DoSubstitutionsAllEntriesRecursive leaves as it is, since
            /// it only rewrites "{_AT_}".
            /// </summary>
            public class C_Dialogs
            {
                public string T_TaskStartDebugger = "@Script Debugger Start";
                public string T_ProjectResultExportSetupEditor = "@Export Ergebnis Einstellungen";
                public string T_ApplicationName = "@openAnalyzerX";
                public string T_LangFileIssues = "@Sprachdatei: Fehlende Lokalisierung";
                public string T_ExportBatchFile = "@Start-Datei schreiben (Batch-File)";
                public string T_ExportBatchFileSaveFile = "@Bitte Ziel-Pfad für Export-Datei wählen...";
                public string T_TextDialog = "@Text";
                public string T_RichtTextDialog = "@Text (RichText)";
                public string T_TaskDialog = "@Ausführen";
                public string T_TableLayoutEditorDialog = "@Tabellen-Layout bearbeiten";
                public string T_SystemReferenceDialog = "@System Referenz hinzufügen";
                public string T_SelectResourceFolderDialog = "@Ressource erstellen";
                public string T_SelectLanguageDialog = "@Sprache auswählen";
                public string T_ReferenceTreeDialog = "@Referenz auswählen";
                public string T_ParameterEditorDialog = "@Parameter bearbeiten";
                public string T_ParameterAssignmentDialog = "@Parameter zuordnen";
                public string T_LocalizationTableDialog = "@Lokalisierung bearbeiten";
                public string T_FunctionResultDialog = "@Ergebnis anzeigen";
                public string T_ExportAppDialog = "@Vorlage exportieren";
                public string T_CustomerLegacyListDialog = "@Kunden-Legacy-Liste erstellen";
                public string T_DefaultSeriesTypesDialog = "@Standard Serientypen bearbeiten";
                public string T_ColumnMappingEditorDialog = "@Spalte(n) auswählen";
                public string T_ColorSettingsDialog = "@Farben bearbeiten";
                public string T_ChartLayoutEditorDialog = "@Diagramm-Layout bearbeiten";
                public string T_ChartDataEditorDialog = "@Diagramm bearbeiten";
                public string T_AssignmentEditorDialog = "@Zuweisung bearbeiten";
                public string T_AssemblyReferenceDialog = "@Projekt-Dll auswählen";
                public string T_DownloadcenterDialog = "@Download-Center";
                public string T_MaintenanceDialog = "@Wartung";
                public string T_ProxyCredentialsDialog = "@Proxy Zugangsdaten";
                public string T_TransformationScriptDialog = "@Skript bearbeiten";
                public string T_TransformationScriptCodeSnippetDialog = "@Hilfe anzeigen";
                public string T_PasswordInputDialog = "@Passwort eingeben";
                public string T_ParameterCustomizationDialog = "@Parameter anpassen";
            }

            public class C_Specials
            {
            }

            #region -- messages --
            public partial class C_AllMessages
            {
                /// <summary>
                /// The four message groups form the second path segment, as in
                /// "Messages.Warnings.&lt;FieldName&gt;".
                /// </summary>
                public C_Questions Questions = new();
                public C_Errors Errors = new();
                public C_Informations Informations = new();
                public C_Warnings Warnings = new();

                /// <summary>
                /// In this class, the digit after "T" equals the number of composite-format
                /// placeholders in the default text: T_ entries have none, and
                /// T3_KeywordsImportReplace uses {0} to {2}. The initializers are German text,
                /// matching _defaultLanguage "de", and use \r\n for line breaks.
                /// </summary>
                public class C_Questions
                {
                    /// <summary>
                    /// Composite format with one argument; the argument is shown between quotes on
                    /// its own line.
                    /// </summary>
                    public string T1_LocalizationReset = "@Soll die Lokalisierung für diesen Baustein zurückgesetzt werden?\r\n\r\n'{0}'\r\n\r\nHierdurch werden alle vorhandenen Lokalisierungen für alle Sprachen gelöscht.\r\nDie Lokalisierung wird anschließend aus Basis der aktuellen Parameter neu initialisiert.\r\nFortfahren?";
                    public string T1_RemoveProjectExportResult = "@Dieses Ergebnis soll nicht mehr als Export Ergebnis verwendet werden:\r\n\r\n{0}\r\n\r\nFortfahren?";
                    public string T_SaveChanges = "@Änderungen speichern?";
                    public string T1_AddAppScriptObjectFromClipboardScriptExists = "@Der Baustein besitzt schon ein Script mit dem Bezeichner '{0}'.\r\n\r\nMöchten Sie dieses Script ersetzen?\r\n\r\nWählen Sie [Nein], wenn das Script vor dem Hinzufügen umbenannt werden soll.\r\nWählen Sie [Ja], wenn das vorhandene Script überschrieben werden soll.";
                    public string T_SaveAllScriptFilesOverwrite = "@Im Zielverzeichnis sind bereits Script-Dateien oder eine Parameter-Signaturdatei vorhanden.\r\nSollen diese Dateien überschrieben werden?\r\n\r\n[Ja] -> Vorhandene Dateien überschreiben.\r\n[Nein] -> Nur neue Dateien exportieren.\r\n[Abbrechen] -> Vorgang abbrechen.";
                    /// <summary>
                    /// One-placeholder suffix text; {0} takes a count, e.g. 3 gives "... (+3
                    /// weitere)".
                    /// </summary>
                    public string T1_ValueListImportSuffixMore = "@... (+{0} weitere)";
                    public string T1_ValueListImportReplace = "@Soll diese Werte-Liste ({0} Item(s)) importiert werden? Die vorhandene Liste wird hierdurch ersetzt.\r\n\r\nFortfahren?";
                    public string T1_ValueListImportAdd = "@Soll diese Werte-Liste ({0} Item(s)) importiert werden? Die vorhandene Liste wird hierdurch erweitert.\r\n\r\nFortfahren?";
                    /// <summary>
                    /// {0} takes the count and {1} the list text, in that order in the text.
                    /// </summary>
                    public string T2_KeywordsImportAdd = "@In der Zwischenablage stehen {0} Schlagworte:\r\n\r\n{1}\r\n\r\nSollen sie übernommen werden?";
                    public string T3_KeywordsImportReplace = "@In der Zwischenablage stehen {0} Schlagworte, die App hat bereits {1}:\r\n\r\n{2}\r\n\r\nSollen die vorhandenen Schlagworte ersetzt werden?\r\n\r\nJa: ersetzen\r\nNein: anhängen (vorhandene werden nicht doppelt übernommen)\r\nAbbrechen: nichts ändern";
                    public string T1_KeywordsClear = "@Sollen alle {0} Schlagworte entfernt werden?";
                    public string T1_LocalizationTableClearColumn = "@Dieser Vorgang leert alle Inhalte der Spalte [{0}].\r\nFortfahren?";
                    public string T1_LocalizationTableCopyFromDEV = "@Dieser Vorgang kopiert alle Inhalte von Spalte [DEV] nach Spalte [{0}]\r\nHierbei werden alle vorhandenen Inhalte überschrieben.\r\nFortfahren?";
                    public string T1_LocalizationTableRemoveLanguageID = "@Die Sprach-ID [{0}] wird entfernt.\r\nFortfahren?";
                    public string T1_LocalizationTableRemoveMessageID = "@Die Message mit der ID '{0}' wird entfernt.\r\nFortfahren?";
                    public string T_RefreshViewNodeIncludeChildren = "@Möchten Sie auch die Ansicht für alle untergeordneten Knoten im Zweig aktualisieren?";
                    public string T1_DeleteAppScript = "@Soll das Skript '{0}' wirklich entfernt werden?";
                    /// <summary>
                    /// {1} appears before {0} in the text, but the arguments bind by index: with
                    /// arguments ("Data", 5) the text reads "...enthält 5 Datei(en)..." and ends
                    /// with "Data".
                    /// </summary>
                    public string T2_ClearResourceFolder = "@Das Verzeichnis (inkl. Unterverzeichnisse) enthält {1} Datei(en).\r\nMöchten Sie fortfahren und das Verzeichnis leeren?\r\n\r\n{0}";
                    public string T1_PasteResourceFiles = "@Es werden {0} Dateien eingefügt. Möchten Sie fortfahren?";
                    public string T_SelectedCellsToRessourceColumnNames = "@Die Auswahl enthält umbenannte Spalten.\r\nSollen diese Umbenennungen in der Ressource als Spaltenüberschriften verwendet werden?\r\n\r\n[Nein] - Original Spaltenüberschriften verwenden.";
                    public string T_UnlockProject = "@Das Projekt wird dauerhaft entsperrt (Passwortschutz wird entfernt).\r\nMöchten Sie fortfahren?";
                    public string T_UserSettingsChangedRestart = "@Die Änderungen an den Benutzer-Einstellungen werden erst nach dem Neustart des openAnalyzerX wirksam.\r\n\r\nMöchten Sie den openAnalyzerX nun beenden und automatisch neu starten?";
                    public string T3_AppExportAppNameMismatchStore = "@Die App mit dieser GlobalID besitzt im AppStore einen abweichenden Namen:\r\n'{0}'\r\n\r\nName der App im AppStore:\r\n'{1}'\r\n\r\nDie App wird mit diesem Namen exportiert:\r\n'{2}'\r\n\r\nTrotzdem fortfahren?";
                    public string T2_AppExportAppNameNotFoundInStore = "@Es wurde keine App mit dieser GlobalID im AppStore gefunden:\r\n'{0}'\r\n\r\nDie App wird mit diesem Namen exportiert:\r\n'{1}'\r\n\r\nFortfahren?";
                    public string T2_AppExportIdOnlyGuid = "@Die ID der App '{0}' besteht nur aus einer GUID ({1}). Üblich ist ein Präfix, der die App beschreibt (z. B. „<kurzname>_<GUID>“). Soll die App trotzdem mit dieser ID exportiert werden?";
                    public string T1_ProjectExtractReleaseCandidatesIdOnlyGuid = "@Die ID folgender Apps besteht nur aus einer GUID:\r\n{0}\r\nÜblich ist ein Präfix, der die App beschreibt (z. B. „<kurzname>_<GUID>“). Sollen die Apps trotzdem mit dieser ID extrahiert werden?";
                    public string T1_ImportAppPackageProceed = "@Anzahl Bausteinvorlagen in der ZIP Datei: {0}\r\n\r\nMöchten Sie diese nun in den App Store importieren?";
                    public string T1_ConvertAnalysisUpdate = "@Die hinzugefügte Baustein-Ressource wurde für die aktuelle openAnalyzerX Version konvertiert:\r\n\r\n'{0}'\r\n\r\nMöchten Sie die neue Version auch in den Ressourcen aktualisieren?\r\n(Backup der Originaldatei wird erstellt.)";
                    public string T1_SearchTableStartFilterSearch = "@Die ersten {0} Zeilen wurden durchsucht.\r\nMöchten Sie die komplette Tabelle durchsuchen?";
                    public string T_ResourceFileImportOverwrite = "@Es befinden sich schon Dateien mit gleichem Namen im Zielverzeichnis.\r\nSollen diese Dateien überschrieben werden?\r\n\r\n[Ja] -> Alle Dateien überschreiben.\r\n[Nein] -> Nur neue Dateien kopieren.";
                    public string T_ResourceSaveChanges = "@Änderungen vor dem Schließen speichern?\r\n\r\n[Ja] -> Speichern und schließen\r\n[Nein] -> Verwerfen und schließen\r\n[Abbrechen] -> Editor offen lassen";
                    public string T_UnlockResource = "@Die Ressource wird dauerhaft entsperrt (Passwortschutz wird entfernt).\r\nMöchten Sie fortfahren?";
                    public string T1_ProjectConvertedBackup = "@Das Projekt wurde beim Laden konvertiert ({0}).\r\n\r\nMöchten Sie eine Sicherungskopie der Originaldatei speichern?";
                    public string T1_SnapshotReplace = "@Es ist bereits ein Stand festgehalten ({0}).\r\nSoll er durch den aktuellen Stand ersetzt werden?";
                    /// <summary>
                    /// Three placeholders: {0} the time of the saved state, {1} and {2} the two
                    /// lists of modules.
                    /// </summary>
                    public string T3_SnapshotRestore = "@Der festgehaltene Stand vom {0} wird wiederhergestellt. Der aktuelle Aufbau des Projekts wird dabei verworfen.\r\n\r\nBausteine, deren Ergebnisse verworfen werden: {1}\r\nEingefrorene Bausteine, die mit ihren Ergebnissen erhalten bleiben: {2}\r\n\r\nMöchten Sie fortfahren?";
                    public string T_SnapshotRestoreKeepPassword = "@Der Passwortschutz des Projekts wurde geändert, seit der Stand festgehalten wurde.\r\n\r\nSoll der aktuelle Passwortschutz beibehalten werden?\r\n(Bei 'Nein' gilt der Passwortschutz des festgehaltenen Stands.)";
                    public string T_KeepResultsInBranch = "@Im ausgewählten Zweig sind bereits Ergebnisse vorhanden.\r\nMöchten Sie diese behalten?";
                    public string T_ExecuteAppDiscardChildResults = "@Durch die Ausführung gehen Ergebnisse von Unterelementen verloren.\r\nMöchten Sie fortfahren?";
                    public string T_CopyTreeYN = "@Möchten Sie auch alle Unterelemente im Baum kopieren?";
                    public string T1_SaveFileYN = "@Möchten Sie die Änderungen in der Datei '{0}' speichern?";
                    public string T1_OverwriteExistingFileYN = "@Die Datei '{0}' existiert bereits. Möchen Sie die Datei überschreiben?";
                    public string T_DeleteSelectedElementYN = "@Möchten Sie das ausgewählte Element wirklich löschen?";
                    public string T1_DeleteTemplateYN = "@Möchten Sie die Vorlage '{0}' wirklich löschen?";
                    public string T1_ExpiredTemplateLicense = "@Die Lizenzdatei '{0}' ist abgelaufen. Möchten Sie diese Lizenz deaktivieren, damit diese Meldung nicht erneut angezeigt wird?";
                    public string T1_OverwriteExistingTemplate = "@Die Baustein-Vorlage '{0}' existiert bereits. Wollen Sie sie überschreiben?";
                    public string T3_OverwriteWithOlderVersion = "@Von der folgenden Baustein-Vorlage ist bereits eine neuere Version installiert:\r\n\r\n'{0}'\r\n\r\nInstallierte Version: {1}\r\nImportierte Version: {2}\r\n\r\nMöchten Sie die installierte Version wirklich durch die ältere ersetzen?";
                    public string T1_ReplaceWithTemplate = "@Möchten Sie den Baustein aktualisieren?\r\n\r\n'{0}'\r\n\r\nParameterzuordnungen werden dabei (wenn möglich) übernommen.";
                    /// <summary>
                    /// Four placeholders: {0} the module name, {1} and {2} the two versions shown
                    /// as "[v{1}] &gt; [v{2}]", and {3} the GlobalID.
                    /// </summary>
                    public string T4_ReplaceWithTemplateHigherAppVersion = "@Der Baustein '{0}' hat eine höhere Version als das Template im App-Store.\r\n\r\n[v{1}] > [v{2}]\r\nGlobalID: {3}\r\n\r\nMöchten Sie trotzdem aktualisieren?";
                    public string T1_AppTakeOverOriginNotConfirmed = "@Achtung: Für den Baustein '{0}' kann nicht bestätigt werden, dass er aus Ihrem Haus stammt.\r\n\r\nÜbernehmen Sie diesen Baustein nur, wenn Sie seiner Herkunft trauen und sicher sind, dass er im eigenen Haus mit einem Vorgänger Ihres aktuellen Herstellerschlüssels erstellt und signiert wurde - am besten aus Ihrem eigenen Bestand und nicht aus einem Projekt, das Sie von außen erhalten haben. Nach der Übernahme ist er mit Ihrem aktuellen Herstellerschlüssel signiert und gilt überall als Baustein aus Ihrem Haus.\r\n\r\nTrotzdem fortfahren?";
                    public string T1_AppLoadOriginNotConfirmed = "@Achtung: Für den Baustein '{0}' kann nicht bestätigt werden, dass er aus Ihrem Haus stammt.\r\n\r\nLaden Sie diesen Baustein nur, wenn Sie seiner Herkunft trauen und sicher sind, dass er im eigenen Haus mit einem Vorgänger Ihres aktuellen Herstellerschlüssels erstellt und signiert wurde. Ausführen lässt er sich erst, nachdem Sie ihn übernommen haben.\r\n\r\nTrotzdem laden?";
                    public string T3_AppTakeOver = "@Soll der Baustein '{0}' mit dem geladenen Herstellerschlüssel übernommen werden?\r\n\r\nEr wird neu signiert, erhält die Version {1} und setzt mindestens die Programmversion {2} voraus.";
                    /// <summary>
                    /// {1} is the number of occurrences and {0} the module name, so the arguments
                    /// are not in the order they appear in the text.
                    /// </summary>
                    public string T4_AppTakeOverAll = "@Sollen alle {1} Vorkommen des Bausteins '{0}' im Projekt mit dem geladenen Herstellerschlüssel übernommen werden?\r\n\r\nSie werden neu signiert, erhalten die Version {2} und setzen mindestens die Programmversion {3} voraus.";
                    public string T1_CustomAppsExport = "@Sollen die {0} für den Sammler geeigneten Apps als OATX-Dateien in ein Verzeichnis exportiert werden?\r\n\r\nExportieren Sie nur, wenn Sie der Herkunft dieser Apps trauen und sicher sind, dass sie im eigenen Haus erstellt und signiert wurden: Jede Signatur, die daraus in eine Liste aufgenommen wird, gilt danach bei allen Kunden.";
                    public string T1_AppUndoTakeOver = "@Soll die Übernahme des Bausteins '{0}' rückgängig gemacht werden?\r\n\r\nDer Baustein erhält wieder den Stand vor der Übernahme. Änderungen am Baustein seit der Übernahme gehen verloren, die Parameterzuordnungen bleiben erhalten. Der Baustein muss neu ausgeführt werden.";
                    public string T1_ReplaceWithTemplateBranch = "@Möchten Sie den Baustein inkl. aller untergeordneten Bausteine im Zweig aktualisieren?\r\n\r\n'{0}'\r\n\r\nParameterzuordnungen werden dabei (wenn möglich) übernommen.";
                    public string T_ReplaceWithTemplateBranchRoot = "@Möchten Sie alle Bausteine im Projektbaum aktualisieren?\r\n\r\nParameterzuordnungen werden dabei (wenn möglich) übernommen.";
                    public string T1_ReplaceWithTemplateBranchGroup = "@Möchten alle untergeordneten Bausteine dieser Gruppe aktualisieren?\r\n\r\n'{0}'\r\n\r\nParameterzuordnungen werden dabei (wenn möglich) übernommen.";
                    public string T_ReplaceAllWithTemplate = "@Möchten Sie auch alle untergeordneten Bausteine aktualisieren?\r\nParameterzuordnungen werden dabei (wenn möglich) übernommen.";
                    public string T1_DeleteDirectory = "@Möchten Sie das Verzeichnis löschen?\r\n\r\n{0}\r\n\r\nDateien und Verzeichnisse, die sich in diesem Verzeichnis befinden werden ebenfalls gelöscht.\r\n\r\n!Achtung! Die Dateien werden endgültig aus dem Dateisystem gelöscht.\r\nDieser Schritt kann nicht rückgängig gemacht werden.";
                    public string T1_DeleteFile = "@Möchten Sie die Datei löschen?\r\n\r\n{0}\r\n\r\n!Achtung! Die Datei wird endgültig aus dem Dateisystem gelöscht.\r\nDieser Schritt kann nicht rückgängig gemacht werden.";
                    /// <summary>
                    /// Same index-over-position rule as T2_ClearResourceFolder: {1} holds the count
                    /// and {0} the listed names.
                    /// </summary>
                    public string T2_DeleteFilesFolders = "@Möchten Sie die {1} ausgewählten Dateien/Verzeichnisse löschen?\r\n\r\n{0}\r\n\r\n!Achtung! Die Dateien werden endgültig aus dem Dateisystem gelöscht.\r\nDieser Schritt kann nicht rückgängig gemacht werden.";
                    public string T1_RemoveRootFolder = "@Möchten Sie den Verweis auf das Verzeichnis aus dem Ressourcenpool entfernen?\r\n\r\n{0}\r\n\r\nDas Verzeichnis selber und die darin enthaltenen Dateien werden dabei NICHT aus dem Dateisystem gelöscht.";
                    public string T2_RemoveRootFolders = "@Möchten Sie die Verweise auf die {1} ausgewählten Verzeichnisse aus dem Ressourcenpool entfernen?\r\n\r\n{0}\r\n\r\nDie Verzeichnisse selber und die darin enthaltenen Dateien werden dabei NICHT aus dem Dateisystem gelöscht.";
                    /// <summary>
                    /// {0} sits between two words with no space around it, so the argument itself
                    /// must supply any spacing or line break.
                    /// </summary>
                    public string T1_UpdateNotifierProxyLogin = "@Der Proxyserver verlangt eine Anmeldung{0}Möchten Sie nun die Zugangsdaten eingeben?";
                    public string T_RunLicenseSetup = "@Wollen Sie die Lizenzen automatisch installieren?\r\n\r\nWenn JA, dann wählen Sie das Verzeichnis aus, in dem sich die Lizenzen (Programm-, und Bausteinlizenzen) befinden.";
                    public string T2_ExecuteMissingDependencies = "@Für die Ausführung des Bausteins {0} werden Ergebnisse der Bausteine '{1}' benötigt. Wollen Sie diese Ausführen?";
                    public string T_ResetAllTemplates = "@Wollen Sie alle Baustein-Vorlagen auf die Werkseinstellung zurücksetzen?";
                    public string T_ImportTableLayoutStore = "@Durch den Import einer Table-Layout [Store] Datei wird der aktuelle [Store] Inhalt ersetzt.\r\nTrotzdem fortfahren?";
                    public string T_ClearTableLayout = "@Dieser Vorgang erzeugt ein leeres Tabellen-Layout.\r\nTrotzdem fortfahren?";
                    public string T_RestoreTableLayout = "@Dieser Vorgang setzt das aktuelle Tabellen-Layout zurück. Hierdurch wird die Layout-Übernahme vom Vorgänger-Knoten wieder aktiviert.\r\nTrotzdem fortfahren?";
                    public string T_ResetColumns = "@Dieser Vorgang setzt alle Layout-Informationen (Name, Farbe, Format, Sichtbarkeit) für alle Spalten in der Tabelle zurück. Trotzdem fortfahren?";
                    public string T_ResetOrder = "@Dieser Vorgang setzt die Reihenfolge aller Spalten in der Tabelle auf die ursprüngliche Sortierung zurück. Trotzdem fortfahren?";
                    public string T_ResetWidth = "@Dieser Vorgang setzt die Spaltenbreite aller Spalten in der Tabelle zurück. Trotzdem fortfahren?";
                    public string T_PDFImportClearGfx = "@Markierten Tabellenbereich und alle Spalten- und Zeilen-Trenner löschen?";
                    public string T_PDFImportDiscardColSep = "@Alle Spalten-Trenner entfernen?";
                    public string T_PDFImportDiscardRowSep = "@Alle Zeilen-Trenner entfernen?";
                    public string T_PDFImportDiscardRowColSep = "@Alle Spalten- und Zeilen-Trenner entfernen?";
                    /// <summary>
                    /// {0} is placed inside literal square brackets, e.g. 2 gives "[2] Spalten".
                    /// </summary>
                    public string T1_ResTableEditor_DelCol = "@Es werden [{0}] Spalten gelöscht. Fortfahren?";
                    public string T1_ResTableEditor_DelRow = "@Es werden [{0}] Zeilen gelöscht. Fortfahren?";
                    public string T_ResTableEditor_ClearTable = "@Dieser Vorgang leert den kompletten aktuellen Tabelleninhalt (Zeilen und Spalten).\r\n\r\nFortfahren?";
                    public string T_ResTableEditor_ClearComment = "@Dieser Vorgang leert das Textfeld für den Kommentar.\r\n\r\nFortfahren?";
                    public string T1_ResTableEditor_UndoAll = "@Dieser Vorgang macht alle [{0}] bisherigen Arbeitsschritte rückgängig.\r\n\r\nFortfahren?";
                    public string T_PDFImportLoadTableTemplate = "@Durch das Laden eines Tabellen-Templates werden der aktuell markierte Tabellenbereich, sowie alle Spalten- und Zeilen-Trenner verworfen.\r\n\r\nFortfahren?";
                    public string T_ResetProxyCredentials = "@Proxy-Benutzername und -Passwort zurücksetzen?\r\n\r\nHierdurch werden die gespeicherten Proxy-Anmeldeinformationen gelöscht.";
                    /// <summary>
                    /// Plain text without placeholders, so it is used without formatting.
                    /// </summary>
                    public string T_SaveProxyCredentialsWithoutTest = "@Die Zugangsdaten wurden geändert, aber nicht geprüft.\r\n\r\nMöchten Sie die geänderten Zugangsdaten trotzdem speichern?";
                }
            }
            #endregion
        }
    }
}
