using ApplicationLogic.Apps;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DataObjects;
using ApplicationLogic.Exceptions;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using ApplicationLogic.Assignments;
using dorvitecProxy_net6;
using NLog;
using OAAppFrame.Settings;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace ApplicationLogic.Apps.DataProviders
{
    /// <summary>
    /// Base for the objects handed to user scripts. XmlInclude lists every derived provider so that
    /// XmlSerializer can handle them through this base type.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(CalculationDataProvider))]
    [XmlInclude(typeof(ExportDataProvider))]
    [XmlInclude(typeof(ImportDataProvider))]
    [XmlInclude(typeof(FunctionCallerDataProvider))]
    public abstract class BaseDataProvider
    {
        public AppNodeHandler NodeHandler { get; private set; }

        /// <summary>
        /// Read on every access from NodeHandler.App, so it follows whatever app the node handler
        /// holds.
        /// </summary>
        public BaseApp ExecutingApp { get { return NodeHandler.App; } }

        public BaseCancelableTask ExecutingTask { get; private set; }

        public Project Project { get; private set; }

        /// <summary>
        /// Reached through the executing app's project rather than through the Project property.
        /// </summary>
        public DatabaseWrapper.DatabaseWrapper Database { get { return ExecutingApp.Project.Database; } }

        /// <summary>
        /// These properties are computed on every access. XmlIgnore keeps them out of XML
        /// serialization.
        /// </summary>
        [XmlIgnore] // Serilizable, but does not really need to be serilized (just for completeness)
        public OSPlatform GetOSPlatform => Helper.EnvironmentHelper.GetOSPlatform();

        [XmlIgnore] // Serilizable, but does not really need to be serilized (just for completeness)
        public bool IsOSPlatform_Windows => Helper.EnvironmentHelper.IsOSPlatform_Windows; // From .NET 6

        [XmlIgnore] // Serilizable, but does not really need to be serilized (just for completeness)
        public bool IsOSPlatform_Linux => Helper.EnvironmentHelper.IsOSPlatform_Linux; // From .NET 6

        [XmlIgnore] // Serilizable, but does not really need to be serilized (just for completeness)
        public bool IsOSPlatform_OSX => Helper.EnvironmentHelper.IsOSPlatform_OSX; // From .NET 6

        [XmlIgnore] // Serilizable, but does not really need to be serilized (just for completeness)
        public bool IsOSPlatform_FreeBSD => Helper.EnvironmentHelper.IsOSPlatform_FreeBSD; // From .NET 6

        [XmlIgnore] // Serilizable, but does not really need to be serilized (just for completeness)
        public UserSettings UserSettings => Project.Application.UserSettings;

        [XmlIgnore] // Serilizable, but does not really need to be serilized (just for completeness)
        public SystemSettings SystemSettings => Project.Application.SystemSettings;

        public IOaxProxyInfo GetProxyInfo() => OaxProxy.Current;

        /// <summary>
        /// The arguments are stored as given and none of them is checked here.
        /// </summary>
        public BaseDataProvider(AppNodeHandler nodeHandler, Project project, BaseCancelableTask executingTask)
        {
            NodeHandler = nodeHandler;
            ExecutingTask = executingTask;
            Project = project;
        }

        /// <summary>
        /// Returns the localized text for a given item-id.
        /// </summary>
        public string GetLocalizationDisplayValue(string itemID)
        {
            // Without an executing app the text stays null, which leads to the exception below.
            string localizedText = null;

            if (this.ExecutingApp != null)
            {
                localizedText = this.ExecutingApp.GetLocalizationDisplayValue(itemID);
            }

            // An empty text counts as missing, so this method never returns an empty string.
            if (string.IsNullOrEmpty(localizedText))
            {
                throw new OAException($"BaseDataProvider.GetLocalizationDisplayValue(): No result for given ITEM_ID '{itemID}'");
            }

            return localizedText;
        }

        /// <summary>
        /// Returns the formatted message line for a given message key.
        /// </summary>
        public string GetLocalizationDisplayValue_Message(string msgKey, params object[] args)
        {
            // Formats with args when they are given; a text that fails to format comes back
            // unformatted instead of throwing.
            string localizedText = this.ResolveLocalizationMessage(msgKey, args);

            if (string.IsNullOrEmpty(localizedText))
            {
                throw new OAException($"BaseDataProvider.GetLocalizationDisplayValue_Message(): No result for given MESSAGE_ID '{msgKey}'");
            }

            return localizedText;
        }

        /// <summary>
        /// Returns a notification message (DialogService.ShowNotification): the localized text
        /// for the given message key, formatted with the given args. If the key does not exist or
        /// cannot serve as a (partial) description, the message of the given exception is used.
        /// </summary>
        public string GetLocalizationDisplayValue_ExceptionMessage(string msgKey, Exception exception, params object[] args)
        {
            // Fallback order: the localized text first, then the exception's message, otherwise an
            // exception is thrown.
            string localizedText = this.ResolveLocalizationMessage(msgKey, args);

            if (!string.IsNullOrEmpty(localizedText))
            {
                return localizedText;
            }

            // A null exception or a blank message leaves nothing to fall back to.
            if (exception == null || string.IsNullOrWhiteSpace(exception.Message))
            {
                throw new OAException($"BaseDataProvider.GetLocalizationDisplayValue_ExceptionMessage(): No result for given MESSAGE_ID '{msgKey}'");
            }

            Application.ApplicationLogger.Warn("BaseDataProvider.GetLocalizationDisplayValue_ExceptionMessage(): No result for given MESSAGE_ID '{0}' - falling back to the message of the given exception.", msgKey);

            return exception.Message;
        }

        /// <summary>
        /// Returns null when there is no executing app or the key has no text. Without args the raw
        /// text is returned unformatted.
        /// </summary>
        private string ResolveLocalizationMessage(string msgKey, object[] args)
        {
            if (this.ExecutingApp == null)
            {
                return null;
            }

            string localizedText = this.ExecutingApp.GetLocalizationMessageDisplayValue(msgKey);

            if (string.IsNullOrEmpty(localizedText) || args == null || args.Length == 0)
            {
                return localizedText;
            }

            // For example, "Loaded {0} rows" with args [5] gives "Loaded 5 rows". A placeholder
            // such as "{2}" with only one arg makes Format throw; this is logged and the raw text
            // is returned.
            try
            {
                return string.Format(localizedText, args);
            }
            catch (Exception ex)
            {
                Application.ApplicationLogger.Warn(ex, "BaseDataProvider.ResolveLocalizationMessage(): The localized text for MESSAGE_ID '{0}' could not be formatted - using it unformatted.", msgKey);
                return localizedText;
            }
        }

        /// <summary>
        /// Returns a parameter signature defined in the Excel sheet "Parameters".
        /// Useful when parameter assignment is used to load the files into database
        /// </summary>
        public BaseParameterSignature GetParameterSignature(string parameterName)
        {
            // An unknown name always throws ArgumentException instead of returning null.
            if (this.ExecutingApp.ParameterSignatureExists(parameterName))
            {
                return this.ExecutingApp.GetParameterSignature(parameterName);
            }
            throw new ArgumentException("No ParameterSignature with the name: " + parameterName + " exists");
        }

        /// <summary>
        /// Returns the first Parameter Assignment lined to given Signature 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public BaseAssignment GetParameterAssignment(string parameterName)
        {
            if (this.ExecutingApp.ParameterSignatureExists(parameterName))
            {
                // Throws ArgumentOutOfRangeException when the signature has no assignments.
                return this.ExecutingApp.GetParameterSignature(parameterName).Assignments[0];
            }
            throw new ArgumentException("No ParameterSignature with the name: " + parameterName + " exists");
        }

        /// <summary>
        /// Returns all Parameter Assignments belonging to given Signature 
        /// </summary>    
        public List<BaseAssignment> GetParameterAssignments(string parameterName)
        {
            if (this.ExecutingApp.ParameterSignatureExists(parameterName))
            {
                return this.ExecutingApp.GetParameterSignature(parameterName).Assignments;
            }
            throw new ArgumentException("No ParameterSignature with the name: " + parameterName + " exists");
        }

        /// <summary>
        /// Returns the Single Value of a Parameter Signature. If the Assignment is Optional, it returns the Optional Value 
        /// </summary>
        public BaseDataObject GetParameterData(string parameterName)
        {
            // Resolution order: the first data object of the first assignment, then the optional
            // value, otherwise null. The result is null only for a non-optional signature that has
            // no assignments.
            if (this.ExecutingApp.ParameterSignatureExists(parameterName))
            {
                BaseParameterSignature signature = this.ExecutingApp.GetParameterSignature(parameterName);
                List<BaseAssignment> assignments = signature.Assignments;
                if (assignments.Count > 0)
                {
                    return ExpandIfFileReference(assignments[0].FirstAssignedDataObject);
                }
                if (signature.IsOptional)
                {
                    // Dynamic types should return their currently default (or user assigned) value if they can
                    if (signature is TableLayoutParameterSignature tableLayoutSignature)
                    {
                        return tableLayoutSignature.AssignOptionalValue(this.Project);
                    }
                    else if (signature is ChartLayoutParameterSignature chartLayoutSignature)
                    {
                        return chartLayoutSignature.AssignOptionalValue(this.Project);
                    }
                    return ExpandIfFileReference(signature.OptionalValue); // Expand (for data type: FileReferenceDataObject)
                }
                return null; 
            }
            throw new ArgumentException("No ParameterSignature with the name: " + parameterName + " exists");
        }

        /// <summary>
        /// Returns the values of the Parameter Signature as an IEnumerable
        /// </summary>
        public List<BaseDataObject> GetParameterDataValues(string parameterName)
        {
            // Flattens the values of all assignments. The result can be empty.
            if (this.ExecutingApp.ParameterSignatureExists(parameterName))
            {
                List<BaseDataObject> dataObjectList = new List<BaseDataObject>();
                BaseParameterSignature signature = this.ExecutingApp.GetParameterSignature(parameterName);

                foreach (BaseAssignment assignment in signature.Assignments)
                {
                    // An assignment whose value is a list contributes all of its items; any other
                    // assignment contributes only its first data object.
                    List<BaseDataObject> listItems = assignment.AssignedValue as List<BaseDataObject>;
                    if (listItems != null)
                    {
                        foreach (BaseDataObject item in listItems)
                        {
                            dataObjectList.Add(ExpandIfFileReference(item));
                        }
                        continue;
                    }
                    dataObjectList.Add(ExpandIfFileReference(assignment.FirstAssignedDataObject));
                }

                // The optional value is added only when nothing is assigned and its Value is not
                // null.
                if (!signature.IsAssigned && signature.IsOptional && signature.OptionalValue.Value != null)
                {
                    dataObjectList.Add(ExpandIfFileReference(signature.OptionalValue));
                }

                return dataObjectList;
            }
            throw new ArgumentException("No ParameterSignature with the name: " + parameterName + " exists");
        }

        /// <summary>
        /// FileReferenceDataObject (owned by project settings) will be wrapped to new FileReferenceExpandedDataObject.
        /// Every other type will be returned on default.
        /// </summary>
        private BaseDataObject ExpandIfFileReference(BaseDataObject obj)
        {
            // Returns a new wrapper bound to this provider's Project on every call; the original
            // object is not changed. For any other type the same instance is returned.
            if (obj is FileReferenceDataObject)
                return new FileReferenceExpandedDataObject(Project)
                {
                    Value = ((FileReferenceDataObject)obj).Value,
                    DisplayValue = ((FileReferenceDataObject)obj).DisplayValue,
                };
            return obj;
        }

        /// <summary>
        /// The misspelled name is part of the API that scripts call.
        /// </summary>
        public bool ParamerterExists(string parameterName)
        {
            return this.ExecutingApp.ParameterSignatureExists(parameterName);
        }

        /// <summary>
        /// Prints the given text to the custom console, if the console is not suppressed
        /// </summary>
        internal bool SuppressConsole { get; set; }
        /// <summary>
        /// Internal, so only code in this assembly can suppress output; SwitchApp.Evaluate sets it.
        /// </summary>
        public void PrintToConsole(string text)
        {
            if (SuppressConsole) return;
            // Writes to the process console after formatting by ConsolePrintHelper.
            Console.WriteLine(Helper.ConsolePrintHelper.GetConsoleReadyMessageLine(text, true));
        }
    }
}
