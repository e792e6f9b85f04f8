/*
 * Runs the analysis application without a user interface: it loads settings and language texts,
 * reads a mode word and command-line switches, loads a project file and then executes it, lists
 * its parameters or results, or writes its export catalogue. Main drives the whole flow. Argument
 * parsing fills a SortedDictionary of ParameterArgsWrapper keyed by parameter index, and
 * ExecuteProject later assigns those values to the project parameters before running it and
 * exporting results. LoadApplication must run first, because it sets the static Application that
 * every help and error text reads. flagService is set while parsing and changes which files the
 * mode methods write. Failures end the process with exit code 1 and success with exit code 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using ApplicationLogic;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Helper;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using NLog;
using OAAppFrame.Handlers;
using OAAppFrame.Settings;

namespace HeadlessFramework;

internal class OpenAnalyzerXCL {

	/// <summary>
	/// Shared logger for startup, help, warning and error messages; WriteException writes to it as
	/// well as to the console.
	/// </summary>
	private static readonly Logger _Logger = LogManager.GetLogger("Framework");

	/// <summary>
	/// Matched only against lower-cased arguments, so "-par2L" gives index "2" and suffix "l", and
	/// "-par12dl" gives "12" and "dl". A plain "-par3" leaves the suffix group empty.
	/// </summary>
	private static Regex regxPar = new Regex("^-par([0-9]+)(l|dl|cu|fr)?$");

	/// <summary>
	/// Case-sensitive and applied to trimmed values that are not lower-cased, so "es-ES" passes
	/// while "es-es" or a three-part name fails before any culture lookup is tried.
	/// </summary>
	private static Regex regxParCult = new Regex("^[a-z]{2}-[A-Z]{2}$");

	/// <summary>
	/// Filled in Main before the argument loop; IsParameterString consults it to decide whether an
	/// argument is a switch rather than a value.
	/// </summary>
	private static HashSet<string> knownPar = new HashSet<string>();

	/// <summary>
	/// Set by "-service" during parsing. In service mode, parameters.csv, results_preview.csv and
	/// results.txt are written next to the project file, and export-path conflicts block execution.
	/// </summary>
	private static bool flagService = false;


	/// <summary>
	/// Created by LoadApplication. Most methods below dereference it without a null check, so
	/// nothing may run before LoadApplication.
	/// </summary>
	internal static Application? Application;


	/// <summary>
	/// Assigned once the project loads; Main then passes it to the mode method, closes its database
	/// and cleans it up.
	/// </summary>
	private static Project? loProject;

	/// <summary>
	/// Chosen from the first argument without regard to case; None stands for an unknown mode word
	/// and is rejected only after all switches have been parsed.
	/// </summary>
	private enum Mode {
		None,
		Execute,
		Parameter,
		Result,
		ExportCatalog
	}



	#region PUBLIC



	private static void Main(string[] args) {
		// Registers the code-page encodings, which .NET does not provide by default, so legacy
		// single-byte encodings can be read or written later.
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

		// Global catch-all unhandled exception handler: log the exception before the process terminates.
		AppDomain.CurrentDomain.UnhandledException += (object sender, UnhandledExceptionEventArgs exArgs) => {
			// Only logs. Flushing matters because buffered NLog targets would otherwise lose the
			// fatal entry when the process ends.
			var ex = exArgs.ExceptionObject as Exception;
			_Logger.Fatal(ex, "Unhandled exception on background thread (IsTerminating={0})", exArgs.IsTerminating);
			LogManager.Flush();
		};

		// Captured before anything can change the current directory; it is the base for a relative
		// -cwd value.
		string shellWorkDir = Directory.GetCurrentDirectory();

		// Must come first because it sets Application, whose texts the help output below reads. It
		// can end the process itself on initialisation or license errors.
		LoadApplication();


		// Read once and used for both the -cu culture and every per-parameter culture checked
		// after parsing.
		var whitelistedCultureNames = Application.SystemSettings.GetRuntimeCultureInfoNamesWhiteList();


		bool parArgError = false;

		// Needs at least two arguments, mode and projectfile
		// otherwise show help
		if (args.Length < 3) {
			// With fewer than three arguments only a trailing "-h" is accepted. For example
			// "execute -h" prints the help and returns from Main, which gives exit code 0; any
			// other short call is a usage error.
			if (args.Length > 0 && args[args.Length - 1].ToLower() == "-h") {
				WriteConsoleOutput(GetHelpInfo(Application.LanguageHandler.AllText.Labels.T_HeadlessModeHelpRequested));
				return;
			}
			else {
				parArgError = true;
			}
		}


		// Show error message if invalid parameters
		if (parArgError) {
			// Usage errors print the help with the error text and end with exit code 1.
			WriteConsoleOutput(GetHelpInfo(Application.LanguageHandler.AllText.Messages.Errors.T_HeadlessModeWrongNumParams));
			Environment.Exit(1);
			return;
		}

		// check args for valid args
		knownPar.Add("-h");
		// The "-h" added above is matched directly in the loop; these entries only serve
		// IsParameterString.
		knownPar.Add("-p");
		knownPar.Add("-cu");
		knownPar.Add("-cwd");
		knownPar.Add("-service");

		// Stays empty when no -p is given. The later resolution then returns it unchanged and the
		// File.Exists check reports the missing file.
		string projectFilePath = "";
		// Filled only while the -cu value is being checked; after that step, later code reads
		// cultureFromStartArg.
		string projectCultureInfoName = "";




		// Read working directory early (before project file can be loaded)
		string wd_from_arg = GetWorkingDirectoryFromArgs(args, shellWorkDir);


		// project culture name from -cu arg
		CultureInfo? cultureFromStartArg = null;

		// project culture name from project file
		CultureInfo? cultureFromProjectFile = null;



		// -cwd is read in a separate pass above, so it takes effect for resolving -p wherever it
		// appears on the line, even after -p.
		Mode mode = Mode.None;
		// Upper-casing makes "execute", "Execute" and "EXECUTE" equivalent. An unknown word leaves
		// Mode.None, which is reported after parsing so that argument errors come first.
		switch (args[0].ToUpper()) {
			case "EXECUTE":
				mode = Mode.Execute;
				break;
			case "PARAMETERS":
				mode = Mode.Parameter;
				break;
			case "RESULTS":
				mode = Mode.Result;
				break;
			case "EXPORT-CATALOG":
				mode = Mode.ExportCatalog;
				break;
			default:
				mode = Mode.None;
				break;
		}

		// Sorted by parameter index, so the echo and the assignments in ExecuteProject run in
		// ascending order, for example -par0, -par2, -par10.
		var parWrappers = new SortedDictionary<int, ParameterArgsWrapper>();

		// record all passed command line arguments
		// record will be shown only in execute mode
		// and if an error did not occur
		string? paramError_msg = null;

		// Pairs of switch and value collected only for the echo printed in Execute mode.
		var paramsCheckerList = new List<string[]>();


		// loop remaining args
		for (var i = 1; i <= args.Length - 1; i++) {
			// Starts at 1 to skip the mode word. A "-h" anywhere prints the help and returns with
			// exit code 0 even after other errors.
			if (args[i].ToLower() == "-h") {
				WriteConsoleOutput(GetHelpInfo(Application.LanguageHandler.AllText.Labels.T_HeadlessModeHelpRequested));
				return;
			}

			// These switches need a following value that is not itself a switch. The value is
			// visited again on the next iteration but matches no branch, because IsParameterString
			// already rejected anything starting with "-". For example "-p -cu de-DE" sets the
			// error to "-p".
			if (args[i].ToLower() == "-p" || args[i].ToLower() == "-cu") {
				if ((i == args.Length - 1)) {
					paramError_msg = args[i];
					break;
				}
				else if (IsParameterString(args[i + 1])) {
					paramError_msg = args[i];
					break;
				}

				switch (args[i].ToLower()) {
					case "-p":
						projectFilePath = args[i + 1];

						// Recorded as typed, before resolution, so the echo shows the user's path.
						paramsCheckerList.Add(["-p", projectFilePath]);
						string? fixedProjectFilePath = null;
						try {
							// The project file is read here only for its culture. Any exception,
							// including one for a missing or unreadable file, prints the resolved
							// path and the exception, then exits with code 1.
							fixedProjectFilePath = CheckAndFixProjectFilePath(projectFilePath, wd_from_arg);
							var prj = Project.DeserializeProjectFile(fixedProjectFilePath);
							// default project culture from project file settings
							if (prj != null && !string.IsNullOrWhiteSpace(prj.ProjectCultureInfoName)) {
								// This culture becomes the default only for -parN arguments that
								// come after -p, because it is applied while each -parN is parsed.
								prj.SetCultureInfo(prj.ProjectCultureInfoName);
								cultureFromProjectFile = prj.GetCultureForExecution();
							}
						}
						catch (Exception ex) {
							WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T3_HeadlessModeGetProjectCultureException, fixedProjectFilePath, ex.GetType(), ex.Message));
							Environment.Exit(1);
							return;
						}
						break;
					case "-cu": {
						projectCultureInfoName = args[i + 1];

						// A blank -cu value is skipped entirely, so it is neither echoed nor used
						// as a culture.
						if (string.IsNullOrWhiteSpace(projectCultureInfoName)) {
							continue;
						}

						projectCultureInfoName = projectCultureInfoName.Trim();

						// The format is checked before the whitelist, so a malformed name gets the
						// format message rather than the whitelist message.
						if (!regxParCult.IsMatch(projectCultureInfoName)) {
							WriteConsoleOutput(GetHelpInfo(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_HeadlessModeInvalidProjectCultureName, projectCultureInfoName)));
							Environment.Exit(1);
							return;
						}

						// The name must appear exactly in the whitelist; the configured whitelist
						// string is appended to the message so the user sees the allowed names.
						if (!whitelistedCultureNames.Contains(projectCultureInfoName)) {
							var errMsg = string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_HeadlessModeProjectCultureNameWhitelist, projectCultureInfoName);
							if (!string.IsNullOrWhiteSpace(Application.SystemSettings.RuntimeCultureInfoNamesWhiteList)) {
								errMsg += "\r\nWhitelist = " + Application.SystemSettings.RuntimeCultureInfoNamesWhiteList;
							}
							WriteConsoleOutput(GetHelpInfo(errMsg));
							Environment.Exit(1);
							return;
						}

						try {
							// GetCultureInfo throws for names the runtime does not know, even when
							// they pass the format check and the whitelist; any such exception
							// becomes a usage error.
							cultureFromStartArg = CultureInfo.GetCultureInfo(projectCultureInfoName);
						}
						catch {
							WriteConsoleOutput(GetHelpInfo(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_HeadlessModeInvalidProjectCultureName, projectCultureInfoName)));
							Environment.Exit(1);
							return;
						}
						// Only a culture that passed every check is echoed.
						paramsCheckerList.Add(["-cu", projectCultureInfoName]);
						break;
					}
					default:
						break;
				}
			}
			else if (args[i].ToLower() == "-service") {
				flagService = true;
				// Stored with an empty value; the echo prints "-service" on its own.
				paramsCheckerList.Add(["-service", ""]);
			}
			else if (regxPar.IsMatch(args[i].ToLower())) {
				int parID = -1;
				string? part = null;

				// Like -p and -cu, a -parN switch at the end of the line or followed by another
				// switch stops parsing with this switch as the error.
				if ((i == args.Length - 1)) {
					paramError_msg = args[i];
					break;
				}

				if (IsParameterString(args[i + 1])) {
					paramError_msg = args[i];
					break;
				}

				string parArgVal = args[i + 1];

				Match m = regxPar.Match(args[i].ToLower());
				if (m.Groups.Count >= 2) {
					// An index too large for int fails TryParse and becomes -1, so
					// "-par99999999999 x" is ignored silently by the parID check below.
					parID = int.TryParse(m.Groups[1].Value, out parID) ? parID : -1;
				}

				// This regex always yields three groups; the optional suffix group is simply empty
				// when no suffix was written.
				if (m.Groups.Count == 3 && !string.IsNullOrEmpty(m.Groups[2].Value)) {
					part = m.Groups[2].Value;
				}

				if (parID >= 0) {
					if (!parWrappers.ContainsKey(parID)) {
						// The first argument seen for an index creates the wrapper from its own
						// value, whichever suffix it had; a later plain -parN overwrites that
						// value.
						parWrappers.Add(parID, new ParameterArgsWrapper(parArgVal));
					}

					// default param culture from project file | cultureFromProjectFile
					if (cultureFromProjectFile != null) {
						// The project culture and then the -cu culture are reapplied on every
						// -parN argument. With "-cu de-DE -par1cu en-US -par1 5" the final culture
						// of parameter 1 is de-DE, so a per-parameter culture holds only when it
						// comes after every other argument for that index.
						parWrappers[parID].Culture = cultureFromProjectFile;
					}

					// override defaults cultureInfo from -cu|-p=>projekt file => parameter file-value (not param directive -parXcu) == default parameter culture for all parameter
					if (cultureFromStartArg != null) {
						parWrappers[parID].Culture = cultureFromStartArg;
					}

					if (!string.IsNullOrEmpty(part)) {
						if (part == "l") {
							// The list value is stored as one string here; ExecuteProject splits
							// it with ListDelimiter.
							parWrappers[parID].IsList = true;
							parWrappers[parID].ArgValueString = parArgVal;
						}
						else if (part == "dl") {
							// Only the delimiter changes; list mode still needs its own -parNl
							// argument. A blank value is stored as given.
							parWrappers[parID].ListDelimiter = parArgVal;
						}
						else if (part == "cu") {
							// A blank culture value is ignored and keeps whatever culture was
							// applied above.
							if (!string.IsNullOrWhiteSpace(parArgVal)) {
								parArgVal = parArgVal.Trim();
								if (!regxParCult.IsMatch(parArgVal.Trim())) {
									WriteConsoleOutput(GetHelpInfo(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_HeadlessModeInvalidParamCultureName, parArgVal, parID)));
									Environment.Exit(1);
									return;
								}

								try {
									var cult = CultureInfo.GetCultureInfo(parArgVal);
									parWrappers[parID].Culture = cult;
								}
								catch {
									WriteConsoleOutput(GetHelpInfo(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_HeadlessModeInvalidParamCultureName, parArgVal, parID)));
									Environment.Exit(1);
									return;
								}
							}
						}
						else if (part == "fr") {
							if (!string.IsNullOrWhiteSpace(parArgVal)) {
								// Only a non-blank format is stored. ExecuteProject accepts it
								// only for date or time parameters.
								parWrappers[parID].DateTimeParseFormat = parArgVal.Trim();
							}
						}
					}
					else {
						// A plain -parN switches the index back to a single value with the default
						// ";" delimiter. For example "-par2L a;b -par2DL # -par2 c" leaves single
						// value "c" and discards the custom delimiter.
						parWrappers[parID].ArgValueString = parArgVal;
						parWrappers[parID].IsList = false;
						parWrappers[parID].ListDelimiter = ";";
					}
				}
			}
		}

		// dump to paramsCheckerList(string[]) to print out later
		if (parWrappers.Count > 0) {
			// Each index yields a value line, an optional culture and format line under the same
			// switch name, and for lists with a custom delimiter a "DL" line.
			foreach (int key in parWrappers.Keys) {
				var pW = parWrappers[key];
				if (pW != null) {
					string req = string.Format("-par{0}", key);
					// The upper-case "L" marks list parameters only in the echo; parsing itself
					// works on the lower-cased form.
					if (pW.IsList) { req = req + "L"; }
					paramsCheckerList.Add([req, pW.ArgValueString]);
					if (pW.Culture != null || !string.IsNullOrWhiteSpace(pW.DateTimeParseFormat)) {
						var lText = new List<string>();
						if (pW.Culture != null) { lText.Add(string.Format("culture: {0}", pW.Culture)); }
						if (!string.IsNullOrWhiteSpace(pW.DateTimeParseFormat)) { lText.Add(string.Format("format: {0}", pW.DateTimeParseFormat)); }
						if (lText.Count > 0) {
							paramsCheckerList.Add([req, string.Join(" | ", lText).Trim()]);
						}
					}

					// IsCustomListDelimiter decides whether the delimiter differs enough to be
					// echoed; a list that uses the default gets no DL line.
					if (pW.IsList && pW.IsCustomListDelimiter) {
						req = string.Format("-par{0}DL", key);
						paramsCheckerList.Add([req, pW.ListDelimiter]);
					}
				}
			}
		}




		// print ProjectEXE, Project and Params only | not results | with params
		if (paramsCheckerList.Count > 0 && mode == Mode.Execute) {
			// print a debug when execute mode and args was added
			WriteConsoleOutput("================================");
			// The echo appears only in Execute mode; Parameter, Result and Export-Catalog runs
			// stay quiet here.
			WriteConsoleOutput("EXECUTE");
			foreach (var v in paramsCheckerList) {
				if (!string.IsNullOrEmpty(v[0])) {
					v[0] = v[0].Trim();
					// Every other entry prints its value in quotes, for example "-p 'proj.xml'";
					// "-service" has no value to show.
					if (!string.Equals(v[0], "-service")) {
						WriteConsoleOutput(string.Format("{0} '{1}'", v[0], v[1]));
					}
					else {
						WriteConsoleOutput(string.Format("{0}", v[0]));
					}
				}
			}
			WriteConsoleOutput("================================");
		}



		// check the parameter cultures against the whitelist
		if (parWrappers.Count > 0 && Application != null && Application.SystemSettings != null) {
			// This check covers every source of a parameter culture: the project file, -cu and
			// -parNcu. The project file culture is checked against the whitelist only here.
			foreach (int p in parWrappers.Keys) {
				var pW = parWrappers[p];
				if (pW != null && pW.Culture != null) {
					if (!whitelistedCultureNames.Contains(pW.Culture.Name)) {
						var errMsg = string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_HeadlessModeParamCultureNameWhitelist, pW.Culture.Name, p);
						if (!string.IsNullOrWhiteSpace(Application.SystemSettings.RuntimeCultureInfoNamesWhiteList)) {
							errMsg += "\r\nWhitelist = " + Application.SystemSettings.RuntimeCultureInfoNamesWhiteList;
						}
						WriteConsoleOutput(GetHelpInfo(errMsg));
						Environment.Exit(1);
						return;
					}
				}
			}
		}



		// show error message if any
		if (!string.IsNullOrEmpty(paramError_msg)) {
			// The first error text is formatted with an empty argument and trimmed so that it can
			// serve as a heading ending in ":".
			WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ErrorsFound, "").Trim() + ":");
			WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_CMD_ParamError, paramError_msg));
			Environment.Exit(1);
			return;
		}



		// An unknown mode is a usage error, shown with the help like a wrong number of arguments.
		if (mode == Mode.None) {
			WriteConsoleOutput(GetHelpInfo(Application.LanguageHandler.AllText.Messages.Errors.T_HeadlessModeWrongNumParams));
			Environment.Exit(1);
			return;
		}

		// resolve the project file path
		projectFilePath = CheckAndFixProjectFilePath(projectFilePath, wd_from_arg);

		// The path resolved with the -cwd base or the startup path must exist; otherwise the error
		// is printed and the process exits with code 1.
		if (!System.IO.File.Exists(projectFilePath)) {
			WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ErrorsFound, "").Trim() + ":");
			WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_FileNotExist, projectFilePath));
			Environment.Exit(1);
			return;
		}


		// print header
		WriteConsoleOutput(string.Format("{0} v{1}", Assembly.GetExecutingAssembly().GetName().Name, ApplicationLogic.Application.ApplicationVersionRevision));
		WriteConsoleOutput("================================");



		// Passed to the project loader, which receives no way to cancel the load.
		var task = new NonCancelableTask();

		// A refusal (e.g. a locked project) ends with its message and exit code 1.
		try {
			// Only OAException is handled here; other exception types reach the
			// unhandled-exception handler registered above.
			loProject = Project.LoadProject(projectFilePath, Application, task, false);
		}
		catch (OAException ex) {
			WriteException(ex);
			Environment.Exit(1);
			return;
		}

		if (mode == Mode.Execute) {
			// Only execution restores earlier results. The restore may continue in the background,
			// so the wait below blocks until it ends or times out.
			loProject.RootNode.RestoreResults(false);

			WaitForResultRestoreHandler(loProject);

			// break line, was busy
			if (loProject.ResultRestore.RestoreJobsDone > 0) { WriteConsoleOutput(null); }
		}





		// ============
		// Execute Mode
		// ============

		bool bResult = false;
		// Stays -1 outside Execute mode, so the runtime line at the end is printed only for
		// executions.
		long tStart = -1;

		switch (mode) {
			case Mode.Execute:
				tStart = DateTime.Now.Ticks;

				// set to project defined culture in headless execution mode
				// but from the current OS application thread --> CultureInfo.CurrentCulture
				var currThreadDefLang = CultureInfo.CurrentCulture;
				// A valid -cu culture overrides the project's own execution culture. When the
				// chosen culture differs from the current one it becomes the default thread
				// culture and the project culture for this run.
				var projDefLang = loProject.GetCultureForExecution();
				if (cultureFromStartArg != null) { projDefLang = cultureFromStartArg; }

				if (projDefLang != null && !projDefLang.Equals(currThreadDefLang)) {
					WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Messages.Informations.T2_HeadlessModeSetProjectCulture, projDefLang, projDefLang.EnglishName));
					CultureInfo.DefaultThreadCurrentCulture = projDefLang;
					loProject.SetCultureInfo(projDefLang.Name);
				}
				else {
					WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Messages.Informations.T2_HeadlessModeSetProjectCulture, currThreadDefLang, currThreadDefLang.EnglishName));
				}



				// The executable's directory, not the shell directory. After execution the current
				// directory is set to it, whatever the project changed it to.
				var startPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

				// A refused -parN value ends with its message and exit code 1.
				try {
					// Both branches execute the project; they differ only in whether the project
					// receives the -cwd directory as its working directory first.
					if (!string.IsNullOrWhiteSpace(wd_from_arg)) {
						// ProjectWorkingDirectory is where scripts should build paths from if 
						// accessing files or folders from within scripts, or create calls like
						//	Path.Combine(Directory.GetCurrentDirectory(), path) 
						loProject.SetWorkingDirectory(wd_from_arg);
						bResult = ExecuteProject(loProject, parWrappers);
					}
					else {
						// execute without an explicit working directory
						bResult = ExecuteProject(loProject, parWrappers);
					}
				}
				catch (OAException ex) {
					// Parameter assignment or execution can raise OAException, for example for a
					// refused -parN value; it is reported and ends with exit code 1.
					WriteException(ex);
					Environment.Exit(1);
					return;
				}

				// restore current directory to startup path
				Directory.SetCurrentDirectory(startPath);

				// restore default thread culture for next execution
				CultureInfo.DefaultThreadCurrentCulture = currThreadDefLang;

				break;
			// ==============
			// Parameter Mode
			// ==============
			case Mode.Parameter:
				// Parameter, Result and Export-Catalog modes only produce listings and files from
				// the loaded project; none of them runs it.
				GetProjectParameters(loProject);
				break;
			// ==============
			// Results Mode
			// ==============
			case Mode.Result:
				GetProjectResults(loProject);
				break;
			// ==============
			// Export-Catalog Mode
			// ==============
			case Mode.ExportCatalog:
				GetExportResultCatalog(loProject);
				break;
		}


		// Close Job DB for executed job to write to DB-File or when only paramater-info JSON will be build
		loProject.Database.Close();



		// print runtime
		if (tStart > 0) {
			// Any failure while formatting the runtime is swallowed so that it cannot change the
			// exit code.
			try {
				var duration = new TimeSpan(DateTime.Now.Ticks - tStart);
				WriteConsoleOutput("================================");
				WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T1_HeadlessModeRuntime, duration));
			}
			catch (Exception) { }
		}

		// Only Execute and Parameter runs unlock the project file and delete its project data
		// folder; Result and Export-Catalog runs do neither.
		if (mode == Mode.Execute || mode == Mode.Parameter) {
			ApplicationLogic.Project.UnlockProject(projectFilePath, Application);
			// Cleanup exits with code 1 if the folder cannot be deleted, even after a successful
			// execution.
			Cleanup(loProject);
		}

		// Execution Task failed | exit with exitCode(1) --> for headless - service
		if (mode == Mode.Execute && !bResult) {
			// bResult is false when execution failed or did not finish, which gives services
			// calling this program exit code 1.
			WriteConsoleOutput(Application.LanguageHandler.AllText.Messages.Errors.T_ProjectFinishedTaskFailed);
			Environment.Exit(1);
			return;
		}

		// exit with success
		Environment.Exit(0);
	}



	/// <summary>
	/// Returns the first -cwd value as a full, existing directory, or "" when no -cwd is given or
	/// it is followed by nothing or by a switch. Environment variables are expanded and backslashes
	/// become the platform separator. A relative value is resolved against the shell directory, so
	/// "-cwd data" run from "/home/u" gives "/home/u/data". A blank or missing directory ends the
	/// process with code 1.
	/// </summary>
	private static string GetWorkingDirectoryFromArgs(string[] args, string? shellCwd = null) {
		if (args == null || args.Length == 0) { return ""; }

		for (var i = 1; i <= args.Length - 1; i++) {
			if (!string.IsNullOrWhiteSpace(args[i])) {
				if (string.Equals(args[i].ToLower(), "-cwd")) {

					// no args after cwd defined
					if ((i == args.Length - 1) || IsParameterString(args[i + 1])) {
						break;
					}

					string wd = args[i + 1];
					if (!string.IsNullOrWhiteSpace(wd)) {
						wd = ApplicationLogic.Helper.StringHelper.ExpandEnvironmentVariablesXPlat(wd).Trim();
						wd = wd.Replace('\\', Path.DirectorySeparatorChar);

						if (!Path.IsPathFullyQualified(wd)) {
							// use the shells current working directory as the base for relative
							// -cwd values. requires fetching it before changing the cwd.
							if (!string.IsNullOrWhiteSpace(shellCwd) && Path.IsPathFullyQualified(shellCwd)) {
								// Without a usable shell directory, GetFullPath falls back to the
								// current directory of the process.
								wd = Path.GetFullPath(wd, shellCwd);
							}
							else {
								wd = Path.GetFullPath(wd);
							}
						}

						// The return after Exit exists only to satisfy the compiler; Exit does not
						// return.
						if (!Directory.Exists(wd)) {
							WriteConsoleOutput(GetHelpInfo(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamValueCwdInvalidDirecory, wd)));
							Environment.Exit(1);
							return "";
						}

						return wd.Trim();
					}
					else {
						WriteConsoleOutput(GetHelpInfo(Application.LanguageHandler.AllText.Messages.Errors.T_ParamValueCwdEmpty));
						Environment.Exit(1);
						return "";
					}
				}
			}
		}
		return "";
	}


	/// <summary>
	/// Resolves a project path. An absolute existing path is returned as is. A relative path is
	/// tried against the -cwd directory when one is given, otherwise against the application
	/// startup path; when -cwd is given but the file is not there, the startup path is not tried.
	/// If nothing matches, the trimmed input comes back unchanged and the caller's File.Exists
	/// check reports it.
	/// </summary>
	private static string CheckAndFixProjectFilePath(string checkPath, string currentWorkDirExecute) {
		if (string.IsNullOrWhiteSpace(checkPath)) { return checkPath; }

		checkPath = checkPath.Trim();

		// always return fully qualified path, when file exists
		if (Path.IsPathFullyQualified(checkPath) && System.IO.File.Exists(checkPath)) {
			return checkPath;
		}
		else if (!Path.IsPathFullyQualified(checkPath)) {
			// try current work directory
			if (!string.IsNullOrWhiteSpace(currentWorkDirExecute) && Path.IsPathFullyQualified(currentWorkDirExecute)) {
				string checkWD = Path.GetFullPath(checkPath, currentWorkDirExecute);
				if (System.IO.File.Exists(checkWD)) {
					return checkWD;
				}
			}
			else {
				// try startup-path
				string instPath = Path.GetFullPath(checkPath, Application.ApplicationStartupPath);
				if (System.IO.File.Exists(instPath)) {
					return instPath;
				}
			}
		}

		return checkPath;
	}

	/// <summary>
	/// Null or blank messages become empty lines, which callers use as separators, for example
	/// WriteConsoleOutput(null).
	/// </summary>
	internal static void WriteConsoleOutput(string? msg) {
		if (string.IsNullOrWhiteSpace(msg)) { msg = string.Empty; }
		Console.WriteLine(ConsolePrintHelper.GetConsoleReadyMessageLine(msg, false));
	}

	/// <summary>
	/// False for a null project or a missing restore handler, so callers need no null checks of
	/// their own.
	/// </summary>
	public static bool IsResultRestoreHandlerBusy(Project prj) {
		return prj != null && prj.ResultRestore != null && prj.ResultRestore.IsBusy;
	}

	/// <summary>
	/// Polls every 100 ms until the restore handler is idle. After 60 minutes it reports a timeout
	/// and exits with code 1; otherwise it prints the time it waited.
	/// </summary>
	private static void WaitForResultRestoreHandler(Project prj) {
		if (!IsResultRestoreHandlerBusy(prj)) { return; }

		WriteConsoleOutput("WaitForResultRestoreHandler()...");

		var timeoutMin = 60; // minutes
		long tLocalStart = DateTime.Now.Ticks;
		bool bTimeOut = false;

		while (IsResultRestoreHandlerBusy(prj)) {
			Thread.Sleep(100);

			// Elapsed time is measured from wall-clock ticks taken at the start of the wait.
			var tD = new TimeSpan(DateTime.Now.Ticks - tLocalStart);
			if (tD.TotalMinutes >= timeoutMin) {
				bTimeOut = true;
				break;
			}
		}

		if (bTimeOut) {
			WriteException(new Exception(string.Format("WaitForResultRestoreHandler(): {0}", string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_HeadlessModeResultRestoreHandlerTimeout, timeoutMin))));
			Environment.Exit(1);
			return;
		}
		else {
			var tD = new TimeSpan(DateTime.Now.Ticks - tLocalStart);
			WriteConsoleOutput(string.Format("WaitForResultRestoreHandler()... {0}", string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_HeadlessModeResultRestoreHandlerDone, tD)));
		}
	}

	// analysis project folder delete from Data/ProjectData
	private static void Cleanup(Project? poProject) {
		// Runs only for projects with a save path. The data folder is derived from that path and
		// deleted with all its contents; a failure is reported and ends the process with code 1.
		if (poProject != null && !string.IsNullOrEmpty(poProject.ProjectSaveFilePath)) {
			var sPath = Project.GetProjectDataDirectory(poProject.ProjectSaveFilePath).Trim();
			if (Directory.Exists(sPath)) {
				try {
					Directory.Delete(sPath, true);
				}
				catch (Exception ex) {
					WriteException(ex);
					Environment.Exit(1);
				}
			}
		}
	}

	/// <summary>
	/// Any argument starting with "-" counts as a switch, so a value such as "-5" cannot follow a
	/// switch; the switch is then reported as missing its value. Null and empty strings are values,
	/// not switches.
	/// </summary>
	private static bool IsParameterString(string psArg) {
		if (!string.IsNullOrEmpty(psArg)) {
			psArg = psArg.Trim().ToLower();
			if (regxPar.IsMatch(psArg) || knownPar.Contains(psArg) || psArg.StartsWith("-")) {
				return true;
			}
		}
		return false;
	}




	/// <summary>Prints out the projects current available parameters.</summary>
	private static void GetProjectParameters(Project project) {

		// The helper builds the parameter information; the entries read below are the lists stored
		// under "parameters" and "cmdTemp".
		Dictionary<string, object> result = ProjectHelper.GetProjectParameterInfoContent(
			prj: project,
			forceMultiEntryDelim: ";",
			isServiceMode: flagService,
			json_pretty: false
		);

		// csv parameter file for oaxcl-service
		if (flagService && result.ContainsKey("parameters")) {
			// If the entry is not a List<string>, "as" yields null and nothing is written.
			var lsParameters = result["parameters"] as List<string>;
			if (lsParameters != null && lsParameters.Count > 0) {
				// build file 'parameters.csv' for headless-services
				using (StreamWriter outputFile = File.CreateText(Path.Combine(Path.GetDirectoryName(project.ProjectSaveFilePath), "parameters.csv"))) {
					foreach (string line in lsParameters) {
						outputFile.WriteLine(line);
					}
				}
			}
		}



		if (result.ContainsKey("cmdTemp")) {
			var lsParCmdTemp = result["cmdTemp"] as List<string>;
			if (lsParCmdTemp != null && lsParCmdTemp.Count > 0) {
				// For project "run.xml" the file is "cmdTemp_run.txt" next to it. It is written in
				// every mode, not only in service mode.
				var fileName = string.Format("cmdTemp_{0}.txt", Path.GetFileNameWithoutExtension(project.ProjectSaveFilePath).Trim());
				var filePath = Path.Combine(Path.GetDirectoryName(project.ProjectSaveFilePath), fileName);
				using (StreamWriter outputFile = File.CreateText(filePath)) {
					foreach (string cmdTempLine in lsParCmdTemp) {
						outputFile.WriteLine(cmdTempLine);
					}
					return;
				}
			}
		}
	}

	/// <summary>
	/// Prints out the project's current result catalogue: one line per project
	/// result, followed by (if any are configured) one line per export-result
	/// definition plus a line for the JSON export catalogue. In service mode
	/// the full catalogue is also written as 'results_preview.csv' next to the
	/// project file.
	/// </summary>
	private static void GetProjectResults(Project project) {
		// build one result object list from analysis

		List<PropertyReference> LsResults = project.GetConfiguredProjectResults();

		// The configured export setups are listed after the project results; null and empty both
		// count as having no export results.
		List<ProjectResultExportSetupBase> exportResultSetups = project.GetAvailableProjectExportResultSetups(false);
		var hasExportResults = exportResultSetups != null && exportResultSetups.Count > 0;

		WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T_HeadlessModeResultsProjectResults, LsResults.Count));
		foreach (PropertyReference p in LsResults) {
			WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T_HeadlessModeResultsEntry, project.GetProjectResultDisplayName(p)));
		}

		WriteConsoleOutput(null);
		WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T_HeadlessModeResultsExportResults, hasExportResults ? exportResultSetups.Count : 0));

		// export-result names must not collide with any project result name
		// or each other (ignore-case) - suffix _1, _2...
		var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		foreach (PropertyReference p in LsResults) {
			usedNames.Add(project.GetProjectResultDisplayName(p));
		}

		var exportEntries = new List<(string Name, string SourceType, string Ext)>();
		string? catalogName = null;

		if (hasExportResults) {
			foreach (ProjectResultExportSetupBase exportResultSetup in exportResultSetups) {
				// Semicolons are removed because the names go into ";"-separated CSV lines; a
				// setup without a reference ItemID is named "unknown".
				var setupName = exportResultSetup.ResultReference?.ItemID?.Replace(";", "") ?? "unknown";
				var setupDisplayName = setupName;
				int setupNameCnt = 1;
				while (!usedNames.Add(setupDisplayName)) {
					setupDisplayName = $"{setupName}_{setupNameCnt++}";
				}

				string sourceType;
				// The source type follows the setup's runtime class; any other subclass gets an
				// empty type.
				if (exportResultSetup is ProjectResultExportSetupText) {
					sourceType = "Text";
				}
				else if (exportResultSetup is ProjectResultExportSetupChart) {
					sourceType = "Chart";
				}
				else if (exportResultSetup is ProjectResultExportSetupTable) {
					sourceType = "Table";
				}
				else if (exportResultSetup is ProjectResultExportSetupFile) {
					sourceType = "File";
				}
				else {
					sourceType = "";
				}

				var ext = exportResultSetup.GetExtension() ?? "";
				exportEntries.Add((setupDisplayName, sourceType, ext));
				WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T_HeadlessModeResultsExportEntry, setupDisplayName, sourceType, string.IsNullOrEmpty(ext) ? "" : " (" + ext + ")"));
			}

			// export results are exported as '<reportname>_ExportResultsReport.json'
			// - also needs dedup against names already used above
			catalogName = "_ExportResultsReport";
			int catNameCnt = 1;
			while (!usedNames.Add(catalogName)) {
				catalogName = $"_ExportResultsReport_{catNameCnt++}";
			}

			WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T_HeadlessModeResultsExportCatalogEntry, catalogName));
		}

		if (flagService) {
			// project results first, then export results, then the catalogue line
			// whenever export results are configured
			var csvPath = Path.Combine(Path.GetDirectoryName(project.ProjectSaveFilePath), "results_preview.csv");
			using (StreamWriter outputFile = File.CreateText(csvPath)) {
				outputFile.WriteLine("Name;SourceType;ResultType;Extension");
				foreach (PropertyReference p in LsResults) {
					// Project result rows leave ResultType and Extension empty, for example
					// "Total;ProjectResult;;".
					outputFile.WriteLine(project.GetProjectResultDisplayName(p) + ";ProjectResult;;");
				}

				foreach (var entry in exportEntries) {
					var exRName = entry.Name;
					var exSrcType = entry.SourceType;
					var exExt = entry.Ext;
					outputFile.WriteLine($"{exRName};ExportResult;{exSrcType};{exExt}");
				}

				if (catalogName != null) {
					// Present only when export setups exist, because catalogName stays null
					// otherwise.
					outputFile.WriteLine(catalogName + ";ExportCatalog;File;.json");
				}
			}

			WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T_HeadlessModeResultsPreviewWritten, csvPath));
		}
	}

	/// <summary>
	/// Builds the JSON export-result catalogue and writes it next to the project
	/// file as '&lt;projectname&gt;_ExportResultsReport.json'.
	/// </summary>
	private static void GetExportResultCatalog(Project project) {
		// The JSON is written even when no export setups exist, and the empty-catalogue note is
		// printed after it.
		List<ProjectResultExportSetupBase> exportResultSetups = project.GetAvailableProjectExportResultSetups(false);

		var reporter = new ProjectResultExportSetupJSONReporter(exportResultSetups, project);
		var jsonReporterContent = reporter.GetJSONReport();

		var exportCatalogueFilePath = Path.Combine(
			Path.GetDirectoryName(project.ProjectSaveFilePath),
			Path.GetFileNameWithoutExtension(project.ProjectSaveFilePath) + "_ExportResultsReport.json"
		);

		// The file name matches the one Do_ExportResults writes, so a later execution overwrites
		// this catalogue.
		File.WriteAllText(exportCatalogueFilePath, jsonReporterContent, Encoding.UTF8);

		if (exportResultSetups == null || exportResultSetups.Count == 0) {
			WriteConsoleOutput(Application.LanguageHandler.AllText.Labels.T_HeadlessModeExportCatalogEmpty);
		}

		WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T_HeadlessModeExportCatalogWritten, exportCatalogueFilePath));
	}

	/// <summary>
	/// Sets parameter assignments and executes the project in headless mode,
	/// then exports the declared results. In service mode the result paths
	/// are written to 'results.txt'.
	/// </summary>
	private static bool ExecuteProject(Project project, SortedDictionary<int, ParameterArgsWrapper> parWrappers) {

		#region Set Parameter Assingments

		// Indices are handled in ascending order. An index at or beyond the project's parameter
		// count only prints a message naming the highest valid index: with 3 parameters, "-par5"
		// reports 5 and 2, and execution continues.
		if (parWrappers != null && parWrappers.Count > 0) {
			foreach (int p in parWrappers.Keys) {
				if (p >= 0 && parWrappers[p] != null) {
					if (p < project.ProjectParameters.Count) {
						string? parVal = parWrappers[p].ArgValueString;

						// --------------------------------------
						// check if -par DateTime Culture Format is a DateParameterSignature or TimeParameterSignature
						BaseParameterSignature dSig = project.ProjectParameters[p].GetParameterSignature(project);
						// A -parNfr format is allowed only for date or time signatures; any other
						// signature ends the process with code 1.
						if (!string.IsNullOrWhiteSpace(parWrappers[p].DateTimeParseFormat) && dSig is not DateParameterSignature && dSig is not TimeParameterSignature) {
							WriteException(new Exception(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_HeadlessModeFormatStringNoDateTimeParam, p, parWrappers[p].DateTimeParseFormat.Trim())));
							Environment.Exit(1);
							return false;
						}


						// --------------------------------------
						// continue value assignment for parameters
						if (dSig is IAssignableFromString assignable) {
							// Clearing first makes the command-line value replace what the project
							// stored instead of adding to it.
							dSig.RemoveAllAssignments();

							// list entry
							if (parWrappers[p].IsList) {
								// The delimiter can be empty only through an explicit blank
								// -parNdl value, because a plain -parN resets it to ";".
								if (!string.IsNullOrEmpty(parWrappers[p].ListDelimiter)) {
									if (!string.IsNullOrWhiteSpace(parWrappers[p].DateTimeParseFormat)) {
										// An exact parse uses the parameter culture when one is
										// set, otherwise the current culture.
										var formatCult = CultureInfo.CurrentCulture;
										if (parWrappers[p].Culture != null) { formatCult = parWrappers[p].Culture; }
										assignable.AssignFromStringListParseExact(parVal, parWrappers[p].ListDelimiter, project, formatCult, parWrappers[p].DateTimeParseFormat);
									}
									else {
										// Here the wrapper culture is passed even when it is null,
										// leaving the choice of culture to the signature.
										assignable.AssignFromStringList(parVal, parWrappers[p].ListDelimiter, project, parWrappers[p].Culture);
									}
								}
								else {
									WriteException(new Exception(Application.LanguageHandler.AllText.Messages.Errors.T_ParameterListDelimiterEmpty));
									Environment.Exit(1);
									return false;
								}
							}

							// non list entry
							else {
								if (!string.IsNullOrWhiteSpace(parWrappers[p].DateTimeParseFormat)) {
									var formatCult = CultureInfo.CurrentCulture;
									if (parWrappers[p].Culture != null) { formatCult = parWrappers[p].Culture; }
									assignable.AssignFromStringParseExact(parVal, project, formatCult, parWrappers[p].DateTimeParseFormat);
								}
								else {
									assignable.AssignFromString(parVal, project, parWrappers[p].Culture);
								}
							}


							// Each assigned parameter is echoed right after assignment, so the
							// console shows the values the run used.
							WriteConsoleOutput(Application.LanguageHandler.AllText.Labels.T_HeadlessModeAssignedParamValues);
							PrintAssignedParameterValues(dSig, p);
							WriteConsoleOutput("================================");
						}
					}
					else {
						// The text receives the refused index and the highest valid one.
						WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ParameterIdUnknown, p, (project.ProjectParameters.Count - 1)));
					}
				}
			}
		}

		#endregion




		#region Project Execution Start and its Results

		ProjectExecutor? exec = new ProjectExecutor(project);
		try {
			// show working directory only if project has a work-directory set
			if (!string.IsNullOrWhiteSpace(project.ProjectWorkingDirectory)) {
				// The working directory is printed as a full path, resolved against the current
				// directory when it is relative.
				WriteConsoleOutput(string.Format("ProjectWorkingDirectory = '{0}'", Path.GetFullPath(project.ProjectWorkingDirectory)));
			}

			// ---------------------------------------------------------------
			// service mode: refuse to execute when export-result targets
			// resolve to the same file path
			if (flagService) {
				// Every conflict is printed before the process exits with code 1, so one run shows
				// all of them.
				var pathConflicts = project.GetExportPathConflicts();
				foreach (var conflict in pathConflicts) {
					WriteException(new Exception(conflict));
				}
				if (pathConflicts.Count > 0) {
					Environment.Exit(1);
					return false;
				}
			}

			// Results are read only after Execute returns; failure or cancellation is checked at
			// the end through TaskFailed and TaskFinished.
			exec.Execute();

			// write file 'results.txt' for each project result that is actually
			// available, for headless-services. Results that are not available
			// are skipped with a warning in the log.
			if (flagService) {
				// Written as "<name>;<result type name>;<value>", one line per available project
				// result, replacing any earlier file.
				using (StreamWriter outputFile = File.CreateText(Path.Combine(Path.GetDirectoryName(project.ProjectSaveFilePath), "results.txt"))) {
					foreach (PropertyReference p in project.ProjectResults) {
						BaseResult? ret = p.GetCorrespondingResult(project);
						if (ret == null) {
							_Logger.Warn(string.Format("results.txt: Projektergebnis '{0}' nicht verfügbar (nicht ausgeführt) - übersprungen.", project.GetProjectResultDisplayName(p)));
							continue;
						}
						var resultValue = ret.DataObject.Value;

						// resolve if file- or folder-reference
						if (ret.DataObject is FileReferenceDataObject fref) {
							if (fref.Value is string p_str && !string.IsNullOrWhiteSpace(p_str)) {
								// takes fully qualified path as is
								p_str = p_str.Trim();
								if (Path.IsPathFullyQualified(p_str)) {
									resultValue = p_str;
								}
								// relative vs project path
								else if (!string.IsNullOrWhiteSpace(project.ProjectWorkingDirectory) && Path.IsPathFullyQualified(project.ProjectWorkingDirectory.Trim())) {
									resultValue = Path.GetFullPath(
										path: p_str,
										basePath: project.ProjectWorkingDirectory.Trim()
									);
								}
								// defaults to command line call current work dir
								else {
									resultValue = Path.GetFullPath(p_str);
								}
							}
						}
						// write all other results type only
						outputFile.WriteLine($"{project.GetProjectResultDisplayName(p).Replace(";", "")};{ret.GetType()};{resultValue}");
					}
				}
			}

			// headless exporting of result files
			Do_ExportResults(project);



			// +++++++++++++++++++++++++++++++++++
			// service mode: append export result paths to 'results.txt'
			if (flagService) {
				// Reruns the same path resolution as above to rebuild which names and files
				// results.txt already lists, so the export lines neither repeat a file nor reuse a
				// name.
				var exportResultSetups = project.GetAvailableProjectExportResultSetups(false);
				if (exportResultSetups?.Count > 0) {
					var resultsFilePath = Path.Combine(Path.GetDirectoryName(project.ProjectSaveFilePath), "results.txt");
					// Both sets ignore case, and file paths are compared as plain strings, without
					// further normalisation.
					var resultsFileReg = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
					var resultsFileRegPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

					// collect the names and resolved file paths of the already
					// recorded project results, so export results are not listed twice
					foreach (PropertyReference p in project.ProjectResults) {
						BaseResult? ret = p.GetCorrespondingResult(project);
						if (ret == null) { continue; }
						resultsFileReg.Add(project.GetProjectResultDisplayName(p).Replace(";", ""));

						if (ret.DataObject is FileReferenceDataObject fref) {
							if (fref.Value is string p_str && !string.IsNullOrWhiteSpace(p_str)) {
								p_str = p_str.Trim();
								string resFPath;
								if (Path.IsPathFullyQualified(p_str)) {
									resFPath = p_str;
								}
								else if (!string.IsNullOrWhiteSpace(project.ProjectWorkingDirectory) && Path.IsPathFullyQualified(project.ProjectWorkingDirectory.Trim())) {
									resFPath = Path.GetFullPath(p_str, project.ProjectWorkingDirectory.Trim());
								}
								else {
									resFPath = Path.GetFullPath(p_str);
								}
								resultsFileRegPaths.Add(resFPath);
							}
						}
					}

					using (StreamWriter outputFile = File.AppendText(resultsFilePath)) {
						foreach (ProjectResultExportSetupBase exportResultSetup in exportResultSetups) {
							// Setups that wrote no file in this run report no path and are not
							// appended.
							string? path = exportResultSetup.GetWrittenFileInfo()?.FullName;
							if (!string.IsNullOrWhiteSpace(path) && !resultsFileRegPaths.Contains(path)) {
								var exportSetupResultName = exportResultSetup.ResultReference?.ItemID?.Replace(";", "") ?? "unknown";

								// export result names must not collide with any
								// name already in results.txt - suffix _1, _2...
								var resultsFileName = exportSetupResultName;
								int resultsFileNameCnt = 1;
								// The same suffix rule as for results_preview.csv: a second
								// "Report" becomes "Report_1".
								while (!resultsFileReg.Add(resultsFileName)) {
									resultsFileName = $"{exportSetupResultName}_{resultsFileNameCnt++}";
								}
								outputFile.WriteLine($"{resultsFileName};{typeof(FileReferenceResult).FullName};{path}");
							}
						}

						// The catalogue is listed only if the JSON file exists, which
						// Do_ExportResults ensures when export setups exist.
						var exportCatalogueFile = Path.GetFileNameWithoutExtension(project.ProjectSaveFilePath) + "_ExportResultsReport.json";
						var exportCatalogueFilePath = Path.Combine(Path.GetDirectoryName(project.ProjectSaveFilePath), exportCatalogueFile);
						if (File.Exists(exportCatalogueFilePath)) {
							var resultsFileName = "_ExportResultsReport";
							int resultsFileNameCnt = 1;
							while (!resultsFileReg.Add(resultsFileName)) {
								resultsFileName = $"_ExportResultsReport_{resultsFileNameCnt++}";
							}
							outputFile.WriteLine($"{resultsFileName};{typeof(FileReferenceResult).FullName};{exportCatalogueFilePath}");
						}
					}
				}
			}


			// =================================================
			// headless mode => return false on error / cancel so the caller exits with code 1
			if (exec.TaskFailed || !exec.TaskFinished) {
				return false;
			}
		}
		catch (Exception ex) {
			// Any exception unlocks the project before the process exits with code 1, because
			// Main's own unlock would never run.
			ApplicationLogic.Project.UnlockProject(project.ProjectSaveFilePath, Application);
			WriteException(ex);
			Environment.Exit(1);
			return false;
		}
		#endregion

		return true;
	}

	// headless mode export result files to current project directory, when declared in the project
	// (project.GetAvailableProjectExportResultSetups)
	private static void Do_ExportResults(Project project) {

		// Exports every configured setup. One failing setup marks only itself and the loop
		// continues; the JSON catalogue written at the end reports each setup's outcome.
		List<ProjectResultExportSetupBase> exportResultSetups = project.GetAvailableProjectExportResultSetups(false);
		if (exportResultSetups != null && exportResultSetups.Count > 0) {
			WriteConsoleOutput("================================");
			WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T1_HeadlessModeExportResults, exportResultSetups.Count));

			var setupNumber = 0;

			foreach (ProjectResultExportSetupBase exportResultSetup in exportResultSetups) {
				string? targetPath = null;

				// Counted before the null check, so messages number setups from 1 in list order,
				// null entries included.
				setupNumber++;
				if (exportResultSetup != null) {
					// Reset before each attempt so the catalogue reflects only this run and not
					// values left over from an earlier export.
					exportResultSetup.FileWrittenPath = null;
					exportResultSetup.ExportError = false;
				}

				// -----
				try {
					BaseResult? result = null;

					if (exportResultSetup != null && exportResultSetup.ResultReference != null && project != null) {
						result = exportResultSetup.ResultReference.GetCorrespondingResult(project);
					}
					if (result == null) {
						WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ExportResultNotAvailable, setupNumber, exportResultSetup?.ResultReference?.ToString()));

						if (exportResultSetup != null) {
							exportResultSetup.ExportError = true;
						}
						continue;
					}

					// prepare result
					result.SetPropertyReference(exportResultSetup.ResultReference);

					targetPath = exportResultSetup.GetResolvedTargetFilePath(project, result);

					// empty path validation | exisiting path
					if (string.IsNullOrWhiteSpace(targetPath)) {
						WriteException(new Exception(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ExportResultTargetPathUnresolvable, setupNumber, exportResultSetup?.ResultReference?.ToString())));

						if (exportResultSetup != null) {
							exportResultSetup.ExportError = true;
						}
						continue;
					}

					// Missing target directories are created; a failure marks the setup as failed
					// and moves on to the next one.
					var targetPathDir = Path.GetDirectoryName(targetPath);
					if (!string.IsNullOrWhiteSpace(targetPathDir) && !Directory.Exists(targetPathDir)) {
						try {
							Directory.CreateDirectory(targetPathDir);
						}
						catch {
							WriteException(new Exception(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T3_ExportResultTargetDirectoryNotFound, setupNumber, targetPathDir, exportResultSetup?.ResultReference?.ToString())));

							if (exportResultSetup != null) {
								exportResultSetup.ExportError = true;
							}
							continue;
						}
					}


					// written result file
					FileInfo? exportedResultFile = null;
					Stopwatch stopwatch = new Stopwatch();


					// ================================
					// Results chart
					if (exportResultSetup is ProjectResultExportSetupChart exChartSetup && result is ChartResult chartResult) {

						// PNG charts are skipped with a message; ExportError stays false and
						// FileWrittenPath stays null.
						if (exChartSetup.Type == ProjectResultExportSetupChartType.PNG) {
							WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T2_HeadlessModeExportResultPNGChartSkipped, setupNumber, targetPath));
						}
						else {

							WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T3_HeadlessModeExportResultWriting, setupNumber, targetPath, "CHART"));
							stopwatch = Stopwatch.StartNew();

							var pathWritten = ExportResultWriter_Chart.WriteExportFile(chartResult, exChartSetup, targetPath, null);
							stopwatch.Stop();
							if (!string.IsNullOrWhiteSpace(pathWritten)) {
								exportedResultFile = new FileInfo(pathWritten);
								WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T2_HeadlessModeExportResultWritingDone, exportedResultFile.Length, stopwatch.Elapsed));

								exportResultSetup.FileWrittenPath = pathWritten;
							}
						}
					}

					// ================================
					// Results text
					else if (exportResultSetup is ProjectResultExportSetupText exTextSetup && result is TextResult textResult) {
						// A text export needs a non-blank string value; anything else marks the
						// setup as failed.
						if (textResult.DataObject is TextDataObject txtDo && txtDo.Value is string txtContent && !string.IsNullOrWhiteSpace(txtContent)) {

							WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T3_HeadlessModeExportResultWriting, setupNumber, targetPath, "TEXT"));
							stopwatch = Stopwatch.StartNew();

							var pathWritten = ExportResultWriter_Text.WriteTextFile(textResult, exTextSetup, targetPath, txtContent);
							stopwatch.Stop();
							if (!string.IsNullOrWhiteSpace(pathWritten)) {
								exportedResultFile = new FileInfo(pathWritten);
								WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T2_HeadlessModeExportResultWritingDone, exportedResultFile.Length, stopwatch.Elapsed));

								exportResultSetup.FileWrittenPath = pathWritten;
							}
						}
						else {
							WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T3_ExportResultTextNoValue, setupNumber, targetPath, exportResultSetup?.ResultReference?.ToString()));

							exportResultSetup.ExportError = true;
						}
					}

					// ================================
					// Results table
					else if (exportResultSetup is ProjectResultExportSetupTable exTableSetup && result is TableReferenceResult tableResult) {
						AppNodeHandler? tableAppNode = null;

						// The table writer needs the app node named by the reference's NodeID;
						// without it the setup is marked as failed.
						if (exTableSetup.ResultReference != null && !exTableSetup.ResultReference.IsNullReference) {
							tableAppNode = project.GetAppNode(exTableSetup.ResultReference.NodeID);
						}

						if (tableAppNode != null) {
							WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T3_HeadlessModeExportResultWriting, setupNumber, targetPath, "TABLE"));
							stopwatch = Stopwatch.StartNew();

							var pathWritten = ExportResultWriter_Table.WriteExportFile(tableResult, tableAppNode, project, new BaseResultResultExportWrapper(exTableSetup, project), exTableSetup, targetPath, null);
							stopwatch.Stop();
							if (!string.IsNullOrWhiteSpace(pathWritten)) {
								exportedResultFile = new FileInfo(pathWritten);
								WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T2_HeadlessModeExportResultWritingDone, exportedResultFile.Length, stopwatch.Elapsed));

								exportResultSetup.FileWrittenPath = pathWritten;
							}
						}
						else {
							WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T3_ExportResultTableAppNodeNotFound, setupNumber, targetPath, exportResultSetup?.ResultReference?.ToString()));
							exportResultSetup.ExportError = true;
						}
					}

					// ================================
					// Results file copy/zip
					else if (exportResultSetup is ProjectResultExportSetupFile fileSetup) {
						// A file setup whose result is not a file reference writes nothing and
						// sets no error flag; the same holds when the setup and result types match
						// no branch.
						if (result is FileReferenceResult fileResult) {
							if (fileResult.DataObject is FileReferenceDataObject fileRefDataObject) {
								string? resPath = fileRefDataObject.Value as string;


								// ----------------
								if (resPath == null || string.IsNullOrWhiteSpace(resPath)) {
									WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T3_ExportResultFileNoPath, setupNumber, targetPath, exportResultSetup?.ResultReference?.ToString()));
									exportResultSetup.ExportError = true;
								}
								else {
									// ---- Get resolved path of this data
									resPath = GetResolvedFilePath(resPath, project);

									// ----------------
									if (System.IO.File.Exists(resPath)) {
										// A source that is already a .zip is never zipped again,
										// even when the setup asks for compression.
										bool compressIt = fileSetup.CompressAfterExport && !resPath.Trim().EndsWith(".zip", StringComparison.OrdinalIgnoreCase);

										WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T3_HeadlessModeExportResultWriting, setupNumber, targetPath, "FILE"));


										// default: don't copy if it's The Same File
										if (!string.Equals(NormalizePath(targetPath), NormalizePath(resPath))) {

											// ----------------
											// remove existing copy if 'FilePathToResult' was = "*.zip"

											if (fileSetup.CompressAfterExport && targetPath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)) {
												// A compressing setup adds ".zip" to the target, so
												// the old archive is removed and that extension
												// stripped; it is added back when compressing, and a
												// source that is already a zip is copied to the
												// stripped name. Example: target "out/report.zip"
												// with compression gives "out/report.zip" holding
												// one entry named "report".
												if (File.Exists(targetPath)) {
													File.Delete(targetPath);
												}
												targetPath = targetPath.Substring(0, targetPath.LastIndexOf(".zip", StringComparison.OrdinalIgnoreCase));
											}


											// ----------------
											string? resultFilePath;

											// if want's to compress file
											var targetTmpFilePath = compressIt ? System.IO.Path.GetTempFileName() : targetPath;

											// The stopwatch covers the copy and any zipping.
											stopwatch = Stopwatch.StartNew();
											// Copying overwrites an existing target. When
											// compressing, the copy goes to a temporary file so
											// that the target name stays free for the archive.
											File.Copy(resPath, targetTmpFilePath, overwrite: true);

											// zip the temp copy, then remove it
											if (compressIt && File.Exists(targetTmpFilePath)) {
												// The archive has one entry named after the target
												// file; for target "out/report" it is
												// "out/report.zip" with entry "report". Deleting the
												// temporary copy is best effort.
												resultFilePath = ApplicationLogic.Helper.FileHelper.CreateZipFile(
													zipFilePath: targetPath + ".zip",
													SourceTargetFileInfos: [
														(targetTmpFilePath, System.IO.Path.GetFileName(targetPath))
													]
												);
												try {
													File.Delete(targetTmpFilePath);
												}
												catch { }
											}
											else {
												// Without compression the target counts as written
												// only if it exists after the copy.
												resultFilePath = File.Exists(targetPath) ? targetPath : null;
											}

											stopwatch.Stop();
											if (!string.IsNullOrWhiteSpace(resultFilePath)) {
												exportedResultFile = new FileInfo(resultFilePath);
												WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T2_HeadlessModeExportResultWritingDone, exportedResultFile.Length, stopwatch.Elapsed));

												exportResultSetup.FileWrittenPath = resultFilePath;
											}
										}
										// source file and target path is the same file, but still write it to log file
										else {
											// When source and target are the same file nothing is
											// copied, yet the path is still recorded so the
											// catalogue and results.txt list it.
											exportedResultFile = new FileInfo(targetPath);

											WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T1_HeadlessModeExportResultWritingSkipped, exportedResultFile.Length));
											exportResultSetup.FileWrittenPath = targetPath;
										}
									}
									else {
										// A missing source file is only reported; the setup is not
										// marked as failed.
										WriteConsoleOutput(string.Format(Application.LanguageHandler.AllText.Labels.T3_HeadlessModeExportResultWritingFileNotExist, setupNumber, resPath, "FILE"));
									}
								}
							}
						}
					}
				}
				catch (Exception ex) {
					// Any exception inside one setup is reported with its target path, and only
					// that setup is marked as failed.
					WriteException(new Exception(string.Format(Application.LanguageHandler.AllText.Labels.T2_HeadlessModeExportResultWritingError, ex.Message, targetPath)));
					if (exportResultSetup != null) {
						exportResultSetup.ExportError = true;
					}
				}
			}


			// finalize exporting
			WriteConsoleOutput("================================");
			WriteConsoleOutput(Application.LanguageHandler.AllText.Labels.T_HeadlessModeExportResultsCatalogue);


			// Built after the loop so that it sees every FileWrittenPath and ExportError set
			// above.
			var catalogue = new ProjectResultExportSetupJSONReporter(exportResultSetups, project);
			var jsonReporterContent = catalogue.GetJSONReport();
			var exportCatalogueFile = Path.GetFileNameWithoutExtension(project.ProjectSaveFilePath) + "_ExportResultsReport.json";
			var exportCatalogueFilePath = Path.Combine(Path.GetDirectoryName(project.ProjectSaveFilePath), exportCatalogueFile);
			WriteConsoleOutput(exportCatalogueFilePath);

			// Named "<project name>_ExportResultsReport.json" next to the project file, replacing
			// any earlier catalogue.
			File.WriteAllText(exportCatalogueFilePath, jsonReporterContent, Encoding.UTF8);
		}
	}

	/// <summary>
	/// Resolves a result file path: environment variables are expanded and backslashes converted,
	/// then an absolute path is normalised. A relative path is tried against an existing absolute
	/// working directory, then against the project file's folder. With working directory
	/// "/data/run", "out\a.csv" becomes "/data/run/out/a.csv". If neither applies the relative path
	/// comes back unchanged.
	/// </summary>
	private static string GetResolvedFilePath(string path, Project project) {
		if (string.IsNullOrWhiteSpace(path)) {
			return string.Empty;
		}

		// Clean-Up
		path = ApplicationLogic.Helper.StringHelper.ExpandEnvironmentVariablesXPlat(path).Trim();
		path = path.Replace('\\', Path.DirectorySeparatorChar);

		if (Path.IsPathFullyQualified(path)) {
			return Path.GetFullPath(path);
		}

		if (!string.IsNullOrEmpty(project.ProjectWorkingDirectory) && Path.IsPathFullyQualified(project.ProjectWorkingDirectory.Trim()) && Directory.Exists(project.ProjectWorkingDirectory.Trim())) {
			return Path.GetFullPath(path, project.ProjectWorkingDirectory.Trim());
		}

		if (!string.IsNullOrEmpty(project.ProjectSaveFilePath) && Path.IsPathFullyQualified(project.ProjectSaveFilePath.Trim()) && Directory.Exists(Path.GetDirectoryName(project.ProjectSaveFilePath.Trim()))) {
			return Path.GetFullPath(path, Path.GetDirectoryName(project.ProjectSaveFilePath.Trim()));
		}

		return path;
	}

	/// <summary>
	/// Produces a comparison key only: a full local path with trailing separators removed, in upper
	/// case. "C:\Out\A.csv\" and "c:\out\a.csv" therefore compare equal.
	/// </summary>
	private static string NormalizePath(string path) {
		if (string.IsNullOrWhiteSpace(path)) {
			return string.Empty;
		}

		// expands environment variables for unix and win ubstyles
		path = Environment.ExpandEnvironmentVariables(path).Trim();

		return Path.GetFullPath(new Uri(path).LocalPath)
				   .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
				   .ToUpperInvariant();
	}

	// {x} available parameter => {y} assigned value(s)
	private static void PrintAssignedParameterValues(BaseParameterSignature sig, int parID) {
		// Prints only ValueAssignment entries. A null value or a value that is not a
		// BaseDataObject is shown as '<NULL>'; when no value assignments exist, nothing is
		// printed.
		if (parID >= 0 && sig != null && sig.IsAssigned && sig.Assignments != null) {
			List<string> assignedVal_texts = new List<string>();
			foreach (var item in sig.Assignments) {
				if (item is ValueAssignment valueAssignment) {
					if (valueAssignment.AssignedValue != null) {
						if (valueAssignment.AssignedValue is BaseDataObject dataO) {
							assignedVal_texts.Add(string.Format("'{0}'", dataO.Value));
							continue;
						}
					}

					// printout a placeholder for missing values
					assignedVal_texts.Add("'<NULL>'");
				}
			}

			if (assignedVal_texts.Count > 0) {
				WriteConsoleOutput(string.Format("-par{0} ({1})", parID, sig.DisplayName));
				foreach (string assignedVal_text in assignedVal_texts) {
					WriteConsoleOutput(string.Format("  assigned value: {0}", assignedVal_text));
				}
			}
		}
	}


	/// <summary>
	/// Every help or error text built by GetHelpInfo also leaves this interruption marker, the
	/// message and the version in the log.
	/// </summary>
	private static void VersionToLogger(string? log_msg = null) {
		_Logger.Info("[======== StartUp Interrupted (Headless) ========]");
		if (!string.IsNullOrWhiteSpace(log_msg)) {
			_Logger.Info(log_msg.Trim());
		}
		_Logger.Info(string.Format("OpenAnalyzerXCL v{0}...", Assembly.GetExecutingAssembly().GetName().Version.ToString(3)));
	}


	/// <summary>
	/// The message comes first, followed by a blank line and the help sections; the final frame
	/// line is appended without a newline because WriteConsoleOutput adds one.
	/// </summary>
	private static string GetHelpInfo(string? log_msg = null) {
		VersionToLogger(log_msg);

		StringBuilder sb = new StringBuilder();

		if (!string.IsNullOrWhiteSpace(log_msg)) {
			sb.AppendLine(log_msg.Trim());
			sb.AppendLine(string.Empty);
		}

		sb.AppendLine("[================================================================]");
		// The version shows three parts followed by the revision in brackets.
		sb.AppendLine(string.Format(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T1_HeadlessModeHelpHeader, string.Format("{0} ({1})", Assembly.GetExecutingAssembly().GetName().Version.ToString(3), Assembly.GetExecutingAssembly().GetName().Version.Revision)));
		sb.AppendLine("[================================================================]");
		sb.AppendLine(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_HeadlessModeHelpParamHelp);
		sb.AppendLine("----------------------------------------------------------------");
		sb.AppendLine(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_HeadlessModeHelpGetParamInfo);
		sb.AppendLine("----------------------------------------------------------------");
		sb.AppendLine(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_HeadlessModeHelpGetResultInfo);
		sb.AppendLine("----------------------------------------------------------------");
		sb.AppendLine(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_HeadlessModeHelpGetExportCatalog);
		sb.AppendLine("----------------------------------------------------------------");
		sb.AppendLine(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_HeadlessModeHelpExecuteProject);
		sb.AppendLine("----------------------------------------------------------------");
		sb.AppendLine(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_HeadlessModeHelpProjectFile);
		sb.AppendLine(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_HeadlessModeHelpProjectCulture); // "-cu es-ES"
		sb.AppendLine(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_HeadlessModeHelpProjectExecuteWorkDir); // "-cwd testdir"
		sb.AppendLine("----------------------------------------------------------------");
		sb.AppendLine(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_HeadlessModeHelpParamAndValues);
		sb.AppendLine(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_HeadlessModeHelpListParam); // "-par2L testA;testB;testC"
		sb.AppendLine(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_HeadlessModeHelpListParamCustomDelimiter); // "-par2DL ###<>###" | separator in list example "tes<>t###<>test2"
		sb.AppendLine(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_HeadlessModeHelpListParamCulture); // "-par23cu es-ES"
		sb.AppendLine(ApplicationLogic.Application.LanguageHandler.AllText.Labels.T_HeadlessModeHelpListParamFormat); // "-par23fr dd.MM.yyyy| hh:mm"
		sb.Append("[================================================================]");

		return sb.ToString();
	}


	/// <summary>
	/// The language file is looked for under
	/// startPath/RepositorySubDir/langSubDir/&lt;LanguageFile&gt;.xml. A missing file or any
	/// exception yields an empty LanguageHandler, so a language problem never stops startup. It
	/// uses Application.LoadLanguage, so Application must already exist.
	/// </summary>
	private static OAAppFrame.Handlers.LanguageHandler Startup_LoadLanguageHandler(OAAppFrame.Settings.SystemSettings sysSet, OAAppFrame.Settings.UserSettings usrSet, string appStartPath, string langSubDir) {
		// Language
		OAAppFrame.Handlers.LanguageHandler langH = null;
		try {
			var langPath = Path.Combine(appStartPath, sysSet.RepositorySubDir, langSubDir, usrSet.LanguageFile + ".xml");
			if (File.Exists(langPath)) {
				langH = Application.LoadLanguage(langPath, usrSet.LanguageFile);
			}
			else {
				langH = new OAAppFrame.Handlers.LanguageHandler();
			}
		}
		catch {
			langH = new OAAppFrame.Handlers.LanguageHandler();
		}
		return langH;
	}

	/// <summary>
	/// Reads UserConfig_v1_5.xml from the resolved user directory; any failure, including a missing
	/// file, falls back to default UserSettings.
	/// </summary>
	private static OAAppFrame.Settings.UserSettings Startup_LoadUserSettings(OAAppFrame.Settings.SystemSettings sysSet) {
		OAAppFrame.Settings.UserSettings usrSet = null;
		try {
			var xser_U = new XmlSerializer(typeof(OAAppFrame.Settings.UserSettings));
			var file_U = new StreamReader(Path.Combine(sysSet.ResolvedUserDir, "UserConfig_v1_5.xml"), Encoding.UTF8);
			try {
				usrSet = xser_U.Deserialize(file_U) as OAAppFrame.Settings.UserSettings;
			}
			finally {
				file_U.Close();
				file_U.Dispose();
				xser_U = null;
			}
		}
		catch {
			usrSet = new OAAppFrame.Settings.UserSettings();
		}
		return usrSet;
	}

	/// <summary>
	/// Unlike the user settings, failure here is fatal. The error is logged and replaced by an
	/// exception naming the expected path; LoadApplication does not catch it, so it reaches the
	/// unhandled-exception handler.
	/// </summary>
	private static OAAppFrame.Settings.SystemSettings Startup_LoadSystemSettings(string sysConfigPath) {
		OAAppFrame.Settings.SystemSettings sysSet = null;
		try {
			var xser = new XmlSerializer(typeof(OAAppFrame.Settings.SystemSettings));
			var file = new StreamReader(sysConfigPath, Encoding.UTF8);
			try {
				sysSet = xser.Deserialize(file) as OAAppFrame.Settings.SystemSettings;
			}
			finally {
				file.Close();
				file.Dispose();
				xser = null;
			}
		}
		catch (Exception ex) {
			_Logger.Error("Error loading SystemConfig");
			_Logger.Error(ex.Message);
			throw new Exception("No valid <SystemConfig.xml> could be loaded.\r\n\r\nPlease put a valid <SystemConfig.xml> file to this location:\r\n\r\n" + sysConfigPath + ".");
		}
		return sysSet;
	}

	/// <summary>
	/// Sets up the static application in order: version strings, system settings, user settings
	/// with defaults filled from the system settings, language texts, then InitApplication.
	/// Initialisation failures and license errors end the process with code 1; legacy errors are
	/// only printed.
	/// </summary>
	internal static void LoadApplication() {
		OAAppFrame.Logging.TraceEnterMethods();
		_Logger.Info("[======== StartUp (Headless) ========]");

		var stopwatch = new Stopwatch();
		stopwatch.Start();

		// 1.) Get Version | SystemConfig
		var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
		Application = new Application();
		// These static version strings are what Main prints in its header.
		ApplicationLogic.Application.ApplicationVersion = assemblyVersion.ToString(3);
		ApplicationLogic.Application.ApplicationVersionRevision = string.Format("{0} ({1})", assemblyVersion.ToString(3), assemblyVersion.Revision);

		var startPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

		// SysConf: /bin/SystemConfig.xml
		var sysSet = Startup_LoadSystemSettings(Path.Combine(startPath, "SystemConfig.xml"));
		sysSet.SetMainAppVersion(assemblyVersion);

		// load mainApp settings
		var usrSet = Startup_LoadUserSettings(sysSet);

		// if Usersettings are missing defaults to SystemSettings
		if (string.IsNullOrWhiteSpace(usrSet.LanguageFile) && !string.IsNullOrWhiteSpace(sysSet.DefaultLanguageFile)) {
			// An empty user language falls back to the system default file name, in upper case.
			usrSet.LanguageFile = sysSet.DefaultLanguageFile.Trim().ToUpper();
		}
		if (string.IsNullOrWhiteSpace(usrSet.FeatureFile) && !string.IsNullOrWhiteSpace(sysSet.DefaultFeatureFile)) {
			usrSet.FeatureFile = sysSet.DefaultFeatureFile.Trim();
		}

		var langH = Startup_LoadLanguageHandler(sysSet, usrSet, startPath, "languages"); // Language

		try {
			_Logger.Info(string.Format("Loading (Headless) Application v{0}...", ApplicationLogic.Application.ApplicationVersion));
			Application.InitApplication(startPath, Path.Combine(startPath, "SystemConfig.xml"), sysSet, usrSet, langH);
			_Logger.Info("Successfully loaded Application");
		}
		catch (Exception ex) {
			WriteException(ex);
			Environment.Exit(1);
			return;
		}

		stopwatch.Stop();
		// Milliseconds are divided by 1000.0 because DurationNotation takes seconds.
		_Logger.Info("Loading Applicationsettings took: " + OAAppFrame.Common.StringFunctions.DurationNotation(stopwatch.ElapsedMilliseconds / 1000.0, ""));

		var lsLegacyErrors = ApplicationLogic.Application.InitLegacyListErrors;
		// Legacy errors only print a warning block; startup continues afterwards.
		if (lsLegacyErrors?.Count > 0) {
			WriteConsoleOutput("========================================================================");
			WriteConsoleOutput(Application.LanguageHandler.AllText.Messages.Warnings.T_StartupLicenseCertIssuesHeader);
			WriteConsoleOutput("");
			foreach (string msg in ApplicationLogic.Application.InitLegacyListErrors) {
				WriteConsoleOutput(msg);
			}
			WriteConsoleOutput("");
			WriteConsoleOutput(Application.LanguageHandler.AllText.Messages.Warnings.T_StartupContactSupport);
			WriteConsoleOutput("========================================================================");
		}

		if (ApplicationLogic.Application.InitLicenseErrors != null && ApplicationLogic.Application.InitLicenseErrors.Count > 0) {
			WriteConsoleOutput("========================================================================");
			WriteConsoleOutput(Application.LanguageHandler.AllText.Messages.Warnings.T_StartupLicenseCertIssuesHeader);
			WriteConsoleOutput("");
			int i = 0;
			foreach (var err in ApplicationLogic.Application.InitLicenseErrors) {
				++i;
				WriteConsoleOutput(err);
				// Separators go only between entries, so three errors print two separator lines.
				if (i < ApplicationLogic.Application.InitLicenseErrors.Count) {
					WriteConsoleOutput("--------------------------------");
				}
			}
			WriteConsoleOutput("========================================================================");
			Environment.Exit(1);
			return;
		}

		OAAppFrame.Logging.TraceLeaveMethods();
	}

	/// <summary>
	/// The message is logged, then printed after passing through the console formatter with
	/// throwError set; WriteConsoleOutput formats that text a second time for display.
	/// </summary>
	internal static void WriteException(Exception ex) {
		_Logger.Error(ex.Message);
		WriteConsoleOutput(ConsolePrintHelper.GetConsoleReadyMessageLine(ex.Message, throwError: true));
	}
	#endregion 
}
