using System;
using System.Resources;

namespace OAAppFrame.Handlers
{
    public partial class LanguageHandler
    {
        public partial class C_AllText
        {
            public partial class C_AllMessages
            {
                /// <summary>
                /// Holds the warning texts as public, writable instance fields, so every instance
                /// starts with these German defaults and any holder of an instance can replace a
                /// value at run time. The comment above each field repeats its default text. Texts
                /// with {0}, {1} or {2} are composite format strings. The digit after the leading T
                /// matches the number of placeholders in every field here: T_ fields have none, T1_
                /// one, T2_ two and T3_ three. For example, T3_CustomAppsExportedWithErrors needs
                /// the exported count, the target path and the failed count, in that order. Passing
                /// fewer arguments than the highest index makes String.Format throw a
                /// FormatException. A literal brace added to a text must be written doubled, {{ or
                /// }}, for the same reason. Line breaks are stored inside the strings as \r\n, and
                /// blank lines as \r\n\r\n.
                /// </summary>
                public class C_Warnings
                {
                    //2.01-935 #T# @Hinweis: Der Baustein '{0}' ist nicht im App-Store vorhanden. Ob es sich um die neueste Version handelt, kann nicht geprüft werden.
                    public string T1_AppTakeOverNotInStore = "@Hinweis: Der Baustein '{0}' ist nicht im App-Store vorhanden. Ob es sich um die neueste Version handelt, kann nicht geprüft werden.";

                    //2.08.00-935 #T# @Hinweis: Im App-Store liegt eine neuere Version des Bausteins '{0}' (Projekt: {1}, App-Store: {2}). Die neue Versionsnummer ist möglicherweise schon vergeben.
                    public string T3_AppTakeOverNewerVersionInStore = "@Hinweis: Im App-Store liegt eine neuere Version des Bausteins '{0}' (Projekt: {1}, App-Store: {2}). Die neue Versionsnummer ist möglicherweise schon vergeben.";

                    //9.01.06-494 #T# @Folgende Vorkommen des Bausteins '{0}' wurden nicht übernommen, weil ihr signierter Inhalt von dem des gewählten Bausteins abweicht:\r\n\r\n{1}
                    public string T2_AppTakeOverAllSkipped = "@Folgende Vorkommen des Bausteins '{0}' wurden nicht übernommen, weil ihr signierter Inhalt von dem des gewählten Bausteins abweicht:\r\n\r\n{1}";

                    //R9.6.06-85 #T# @{0} OATX-Dateien wurden exportiert nach:\r\n\r\n{1}\r\n\r\n{2} Dateien konnten nicht exportiert werden. Einzelheiten stehen im Log (OA.log).
                    public string T3_CustomAppsExportedWithErrors = "@{0} OATX-Dateien wurden exportiert nach:\r\n\r\n{1}\r\n\r\n{2} Dateien konnten nicht exportiert werden. Einzelheiten stehen im Log (OA.log).";

                    // oA_R9.6.06-X #T# @Die Proxy-Einstellungen sind aktuell nicht verfügbar, weil die Web-Features des openAnalyzerX in den Einstellungen ausgeschaltet wurden. Schalten Sie die Web-Features in den Einstellungen ein und starten Sie anschließend den openAnalyzerX neu, um Proxy-Einstellungen vorzunehmen.
                    public string T_MaintenanceProxyFeaturesDisabled = "@Die Proxy-Einstellungen sind aktuell nicht verfügbar, weil die Web-Features des openAnalyzerX in den Einstellungen ausgeschaltet wurden. Schalten Sie die Web-Features in den Einstellungen ein und starten Sie anschließend den openAnalyzerX neu, um Proxy-Einstellungen vorzunehmen.";
                    // #T# @Die Web-Features sind für die aktuelle Sitzung gesperrt, weil beim Start keine gültige Proxy-Anmeldung erfolgte. Bitte hinterlegen Sie korrekte Proxy-Zugangsdaten und testen Sie die Verbindung erneut – nach einem erfolgreichen Test werden die Web-Features ohne Neustart wieder freigegeben.
                    public string T_MaintenanceProxyFeaturesDisabledSession = "@Die Web-Features sind für die aktuelle Sitzung gesperrt, weil beim Start keine gültige Proxy-Anmeldung erfolgte. Bitte hinterlegen Sie korrekte Proxy-Zugangsdaten und testen Sie die Verbindung erneut - nach einem erfolgreichen Test werden die Web-Features ohne Neustart wieder freigegeben.";

                    // 8.01-326 #T# @Beim Laden des Programms wurden Probleme mit den Lizenzierungs- oder Zertifikat-Dateien festgestellt:
                    public string T_StartupLicenseCertIssuesHeader = "@Beim Laden des Programms wurden Probleme mit den Lizenzierungs- oder Zertifikat-Dateien festgestellt:";

                    //J1 10.00.00-414 #T# @Es konnten keine gültigen Baustein-Lizenzen importiert/gefunden werden. Bitte überprüfen Sie das Verzeichnis '{0}'
                    public string T1_StartupAppLicenseIssues = "@Es konnten keine gültigen Baustein-Lizenzen importiert/gefunden werden. Bitte überprüfen Sie das Verzeichnis '{0}'";

                    // 8.01-326 #T# @Bitte wenden Sie sich an den dorvitec Support und nennen Sie dort diese Fehlernummern.
                    public string T_StartupContactSupport = "@Bitte wenden Sie sich an den dorvitec Support und nennen Sie dort diese Fehlernummern.";

                    // E 9.9.26-3629 #T# @Der automatische Neustart des openAnalyzerX ist gescheitert (Timeout = {0} Sek.).\r\nBitte schließen Sie das Programm manuell.
                    public string T1_AutoRestartFailed = "@Der automatische Neustart des openAnalyzerX ist gescheitert (Timeout = {0} Sek.).\r\nBitte schließen Sie das Programm manuell.";

                    // 10.3.2026 #T# @Löschvorgang nicht erlaubt: Es sind aktuell {0} Basis-Ordner Verknüpfungen ausgewählt.\r\nOrdner dieses Typs können nur einzeln gelöscht werden.
                    public string T1_DeleteResourceRootFolder = "@Löschvorgang nicht erlaubt: Es sind aktuell {0} Basis-Ordner Verknüpfungen ausgewählt.\r\nOrdner dieses Typs können nur einzeln gelöscht werden.";

                    //C E 9.8.06-493 #T# @Beim Testen der Proxy-Verbindung ist ein Fehler aufgetreten.\r\n\r\n{0}
                    public string T1_MaintenanceDialogProxyCheckFailed = "@Beim Testen der Proxy-Verbindung ist ein Fehler aufgetreten.\r\n\r\n{0}";

                    //E/10.4.2026 #T# @Ungültiges Format. Erwartet: 'http[s]://host:port' (z.B. 'https://proxy.firma.de:8080')
                    public string T_ProxyAddressFormat = "@Ungültiges Format. Erwartet: 'http[s]://host:port' (z.B. 'https://proxy.firma.de:8080')";

                    // E 2.09-211 #T# @Der automatische Neustart des openAnalyzerX kann nicht durchgeführt werden.\r\nStarter nicht gefunden:\r\n\r\n{0}\r\n\r\nBitte starten Sie den openAnalyzerX manuell neu.
                    public string T1_AutomaticRestartError = "@Der automatische Neustart des openAnalyzerX kann nicht durchgeführt werden.\r\nStarter nicht gefunden:\r\n\r\n{0}\r\n\r\nBitte starten Sie den openAnalyzerX manuell neu.";

                    // E 2.09-208 #T# @Die Änderungen im Projekt wurden nicht gespeichert.\r\nDie gezeigten Projektparameter sind möglicherweise bei der Ausführung nicht verfügbar.
                    public string T_WriteBatchFileSaveDeniedByUser = "@Die Änderungen im Projekt wurden nicht gespeichert.\r\nDie gezeigten Projektparameter sind möglicherweise bei der Ausführung nicht verfügbar.";
                    // E 2.09-208 #T# @Änderungen im Projekt müssen gespeichert werden, bevor eine Start-Datei exportiert werden kann.
                    public string T_WriteBatchFileSaveChangesRequired = "@Änderungen im Projekt müssen gespeichert werden, bevor eine Start-Datei exportiert werden kann.";

                    // E 2.09-247 #T# @Es wurden keine Release-Kandidaten für die Extraktion ausgewählt.
                    public string T_ProjectExtractReleaseCandidatesNoneSelected = "@Es wurden keine Release-Kandidaten für die Extraktion ausgewählt.";

                    // E 2.09-248 #T# @Das angegebene Zielverzeichnis ist ungültig.
                    public string T_ProjectExtractReleaseCandidatesOutputPath = "@Das angegebene Zielverzeichnis ist ungültig.";

                    // E 2.09-188 #T# @Es liegt keine Lizenz zum Ausführen des Bausteins '{0}' vor.
                    public string T1_ExecuteNotLicensed = "@Es liegt keine Lizenz zum Ausführen des Bausteins '{0}' vor.";

                    // E 2.09-189 #T# @Es liegt keine Lizenz zum Bearbeiten des Bausteins vor.
                    public string T_EditNotLicensed = "@Es liegt keine Lizenz zum Bearbeiten des Bausteins vor.";

                    // E 2.09-190 #T# @Das ausgewählte Verzeichnis ist nicht das Projektverzeichnis
                    public string T_DirectoryIsNotProjectDirectory = "@Das ausgewählte Verzeichnis ist nicht das Projektverzeichnis";

                    // E 2.09-191 #T# @Die Tabelle '{0}' enthält mehr Datensätze als auf ein Excel Tabellenblatt passen. Soll diese Tabelle trotzdem exportiert werden (die Tabelle wird auf mehrere Tabellenblätter aufgeteilt)?
                    public string T1_TableTooBigForExcel = "@Die Tabelle '{0}' enthält mehr Datensätze als auf ein Excel Tabellenblatt passen. Soll diese Tabelle trotzdem exportiert werden (die Tabelle wird auf mehrere Tabellenblätter aufgeteilt)?";

                    // E 2.09-198 #T# @Spalte '{0}' existiert bereits
                    public string T1_DuplicateColumnName = "@Spalte '{0}' existiert bereits";

                    // E 2.09-199 #T# @Spaltennamen dürfen nicht leer sein
                    public string T_ColumnNameEmpty = "@Spaltennamen dürfen nicht leer sein";

                    // 2.09-238 #T# @Proxy-Check ist gescheitert.
                    public string T_ProxyCheckFailed = "@Proxy-Check ist gescheitert.";

                    // E 2.09-256 #T# @Es konnten keine aktuellen Baustein-Versionsnummern vom Download-Center abgerufen werden.
                    public string T_OnlineGetAppVersionsFailed = "@Es konnten keine aktuellen Baustein-Versionsnummern vom Download-Center abgerufen werden.";

                    // E 2.09-257 #T# @Es konnten keine Release-Kandidaten für Baustein-Knoten (Apps) im Projektbaum ermittelt werden.
                    public string T_ProjectGetAppNodesFailed = "@Es konnten keine Release-Kandidaten für Baustein-Knoten (Apps) im Projektbaum ermittelt werden.";

                    // E 2.09-258# #T# @Es wurden keine Baustein-Knoten im Projektbaum gefunden.
                    public string T_ProjectNoAppNodesFound = "@Es wurden keine Baustein-Knoten im Projektbaum gefunden.";

                    // E 2.09-259 #T# @Die Extraktion von Release-Kandidaten (Bausteinen) kann nicht durchgeführt werden.\r\n(Keine Bausteine gewählt oder Zielverzeichnis ist ungültig).
                    public string T_ProjectExtractAppNodesFailed = "@Die Extraktion von Release-Kandidaten (Bausteinen) kann nicht durchgeführt werden.\r\n(Keine Bausteine gewählt oder Zielverzeichnis ist ungültig).";

                    // E 2.09-260 #T# @Die App mit der globalen ID '{0}' wurde mehrfach\r\nim Projekt als 'Release Kandidat' markiert.
                    public string T1_ProjectGetAppNodesNotUnique = "@Die App mit der globalen ID '{0}' wurde mehrfach\r\nim Projekt als 'Release Kandidat' markiert.";

                    // E 2.09-305 #T# @Der Stand wurde nicht festgehalten: eingefrorene Ergebnisse werden noch aus ihren Sicherungen geladen. Bitte erneut versuchen, sobald das abgeschlossen ist.
                    public string T_SnapshotCaptureResultRestoreBusy = "@Der Stand wurde nicht festgehalten: eingefrorene Ergebnisse werden noch aus ihren Sicherungen geladen. Bitte erneut versuchen, sobald das abgeschlossen ist.";
                    // E 2.09-305 #T# @Der Stand wurde nicht wiederhergestellt: eingefrorene Ergebnisse werden noch aus ihren Sicherungen geladen. Bitte erneut versuchen, sobald das abgeschlossen ist.
                    public string T_SnapshotRestoreResultRestoreBusy = "@Der Stand wurde nicht wiederhergestellt: eingefrorene Ergebnisse werden noch aus ihren Sicherungen geladen. Bitte erneut versuchen, sobald das abgeschlossen ist.";

                    // E 2.09-281 # @Es wurden keine Apps geladen - der App-Store ist leer. Dies deutet üblicherweise auf ein Problem mit der Konfiguration oder der Lizenzierung hin.\r\n\r\nBitte prüfen Sie die Installations- bzw. Lizenz-Konfiguration oder kontaktieren Sie den Support.
                    public string T_StartupNoAppsLoaded = "@Es wurden keine Apps geladen - der App-Store ist leer. Dies deutet üblicherweise auf ein Problem mit der Konfiguration oder der Lizenzierung hin.\r\n\r\nBitte prüfen Sie die Installations- bzw. Lizenz-Konfiguration oder kontaktieren Sie den Support.";
                }
            }
        }
    }
}
