using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.Exceptions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// A parameter an app declares: its name, texts, flags, optional value and the assignments
    /// that give it its values.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ValueListParameterSignature))]
    [XmlInclude(typeof(TextParameterSignature))]
    [XmlInclude(typeof(NumberParameterSignature))]
    [XmlInclude(typeof(BoolParameterSignature))]
    [XmlInclude(typeof(DateParameterSignature))]
    [XmlInclude(typeof(TimeParameterSignature))]
    [XmlInclude(typeof(PasswordParameterSignature))]
    [XmlInclude(typeof(FileReferenceParameterSignature))]
    [XmlInclude(typeof(TableReferenceParameterSignature))]
    [XmlInclude(typeof(ChartParameterSignature))]
    [XmlInclude(typeof(ChartLayoutParameterSignature))]
    [XmlInclude(typeof(TableLayoutParameterSignature))]
    [XmlInclude(typeof(ColumnMappingParameterSignature))]
    public abstract class BaseParameterSignature
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        [XmlIgnore]
        public string DescriptionLocalized => Description;

        public bool IsOptional { get; set; }

        public bool IsHidden { get; set; }

        public bool IsArray { get; set; }

        /// <summary>Whether the value is sensitive (e.g. a password) and is not shown.</summary>
        public bool IsSensible { get; set; }

        public int MaxAssignments { get; set; } = 1;

        /// <summary>The data object type an assignment of this signature holds.</summary>
        [XmlIgnore]
        public abstract Type DataObjectType { get; }

        public bool UseAssignmentHistory { get; set; }

        public BaseDataObject OptionalValue { get; set; }

        public List<BaseAssignment> Assignments { get; set; } = new List<BaseAssignment>();

        [XmlIgnore]
        public bool IsAssigned => Assignments != null && Assignments.Count > 0;

        /// <summary>The name shown in messages: the display name, else the name.</summary>
        private string MessageName => string.IsNullOrWhiteSpace(DisplayName) ? Name : DisplayName;

        /// <summary>
        /// Assigns a value (a new value assignment) and gives its data object, or null when the
        /// value does not fit.
        /// </summary>
        public virtual BaseDataObject AssignValue(object value)
        {
            if (Assignments != null && Assignments.Count >= MaxAssignments)
            {
                return null;
            }
            ValueAssignment assignment = new ValueAssignment(this, null);
            if (assignment.DataObject == null || !IsValidValue(value))
            {
                RemoveAssignment(assignment);
                return null;
            }
            assignment.DataObject.Value = value;
            return assignment.DataObject;
        }

        public void AddAssignment(BaseAssignment assignment)
        {
            Assignments ??= new List<BaseAssignment>();
            Assignments.Add(assignment);
        }

        public void RemoveAssignment(BaseAssignment assignment)
        {
            Assignments?.Remove(assignment);
        }

        /// <summary>
        /// Adds the app nodes this signature's references depend on (with the call depth).
        /// Only nodes whose referenced result or parameter is not available are added, and
        /// their own references are followed one call deeper, as are the references of a
        /// referenced parameter.
        /// </summary>
        public void FindDependencies(Project project, ref List<(int Call, Tree.AppNodeHandler Node)> found, int call)
        {
            found ??= new List<(int Call, Tree.AppNodeHandler Node)>();
            foreach (AppNodeReference reference in GetReferences())
            {
                Tree.AppNodeHandler node = project?.GetAppNode(reference.NodeID);
                if (node?.App == null)
                {
                    continue;
                }
                if (reference.Validate(project).IsValid)
                {
                    // A parameter's value may itself wait for a result.
                    (reference as ParameterReference)?.GetParameterSignature(project).FindDependencies(project, ref found, call + 1);
                    continue;
                }
                if (found.Any(entry => ReferenceEquals(entry.Node, node)))
                {
                    continue;
                }
                found.Add((call, node));
                foreach (BaseParameterSignature signature in (node.App.ParameterSignatures ?? new List<BaseParameterSignature>()).ToList())
                {
                    signature?.FindDependencies(project, ref found, call + 1);
                }
            }
        }

        /// <summary>
        /// The references of the assignments: those of reference assignments and of assigned
        /// data objects that point at a result (e.g. a column mapping).
        /// </summary>
        private List<AppNodeReference> GetReferences()
        {
            List<AppNodeReference> references = new List<AppNodeReference>();
            foreach (BaseAssignment assignment in (Assignments ?? new List<BaseAssignment>()).ToList())
            {
                AppNodeReference reference = assignment switch
                {
                    ReferenceAssignment referenceAssignment => referenceAssignment.Reference,
                    _ => (assignment?.DataObject as PropertyReferenceDataObject)?.Reference,
                };
                if (reference != null && !reference.IsNullReference)
                {
                    references.Add(reference);
                }
            }
            return references;
        }

        public void RemoveAllAssignments()
        {
            Assignments.Clear();
        }

        /// <summary>The data object of the first assignment, null when nothing is assigned.</summary>
        public BaseDataObject GetAssignedDataObject()
        {
            return IsAssigned ? Assignments[0]?.FirstAssignedDataObject : null;
        }

        /// <summary>
        /// Whether a plain value fits this kind of parameter (its type, a value list that binds).
        /// </summary>
        protected virtual bool IsValidValue(object value)
        {
            return true;
        }

        /// <summary>
        /// OK when every assignment holds a fitting value; NotAssigned for a required parameter
        /// without assignments (HasDefaultValueUsed for an optional one), TooManyValues beyond
        /// MaxAssignments, InvalidValue for an empty or unfitting value, and for references
        /// ReferenceInvalid (the node or parameter is gone), DefinedResourceEmpty (the node has
        /// not produced results yet) or ReferencedObjectMissing (the named result, or its table,
        /// is missing).
        /// </summary>
        public virtual ValidationStatus ValidateAssignments()
        {
            var errors = Application.LanguageHandler.AllText.Messages.Errors;
            if (!IsAssigned)
            {
                if (IsOptional)
                {
                    return new ValidationStatus(ValidationStatus.ValidationCode.HasDefaultValueUsed);
                }
                return new ValidationStatus(ValidationStatus.ValidationCode.NotAssigned, Application.LanguageHandler.AllText.Messages.Informations.T_ParameterNotAssigned);
            }
            if (Assignments.Count > MaxAssignments)
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.TooManyValues, string.Format(errors.T3_ParamCheck_TooManyAssignments, MessageName, MaxAssignments, Assignments.Count));
            }
            foreach (BaseAssignment assignment in Assignments.ToList())
            {
                ValidationStatus status = ValidateAssignment(assignment);
                if (!status.IsValid)
                {
                    return status;
                }
            }
            return new ValidationStatus(ValidationStatus.ValidationCode.OK);
        }

        private ValidationStatus ValidateAssignment(BaseAssignment assignment)
        {
            var errors = Application.LanguageHandler.AllText.Messages.Errors;
            object value;
            if (assignment is ReferenceAssignment referenceAssignment)
            {
                ValidationStatus status = ValidateReference(referenceAssignment.Reference, referenceAssignment.Project);
                if (!status.IsValid)
                {
                    return status;
                }
                if (referenceAssignment.Reference is ParameterReference parameterReference)
                {
                    status = parameterReference.GetParameterSignature(referenceAssignment.Project).ValidateAssignments();
                    if (!status.IsValid)
                    {
                        return status;
                    }
                }
                value = referenceAssignment.AssignedValue;
            }
            else
            {
                if (assignment?.DataObject == null)
                {
                    return new ValidationStatus(ValidationStatus.ValidationCode.InvalidValue, errors.T_EmptyAssignment);
                }
                if (assignment.DataObject is PropertyReferenceDataObject propertyReference && propertyReference.Reference != null)
                {
                    ValidationStatus status = ValidateReference(propertyReference.Reference, assignment.Project);
                    if (!status.IsValid)
                    {
                        return status;
                    }
                }
                value = assignment.DataObject;
            }

            List<BaseDataObject> dataObjects = value is List<BaseDataObject> list ? list : new List<BaseDataObject> { value as BaseDataObject };
            foreach (BaseDataObject dataObject in dataObjects)
            {
                if (dataObject == null)
                {
                    return new ValidationStatus(ValidationStatus.ValidationCode.InvalidValue, errors.T_EmptyAssignment);
                }
                if (!DataObjectType.IsInstanceOfType(dataObject))
                {
                    return new ValidationStatus(ValidationStatus.ValidationCode.InvalidValue, errors.T_DataObjectValueWrongType);
                }
                if (!IsValidValue(dataObject.Value))
                {
                    return new ValidationStatus(ValidationStatus.ValidationCode.InvalidValue, dataObject.Value == null
                        ? errors.T_DataObjectValueNotSet
                        : string.Format(errors.T1_DataObjectInvalidValue, dataObject.DisplayValue));
                }
            }
            return new ValidationStatus(ValidationStatus.ValidationCode.OK);
        }

        private ValidationStatus ValidateReference(AppNodeReference reference, Project project)
        {
            var errors = Application.LanguageHandler.AllText.Messages.Errors;
            ValidationStatus status = reference?.Validate(project) ?? new ValidationStatus(ValidationStatus.ValidationCode.ReferenceInvalid);
            switch (status.Code)
            {
                case ValidationStatus.ValidationCode.ReferenceInvalid:
                    return new ValidationStatus(ValidationStatus.ValidationCode.ReferenceInvalid, string.Format(errors.T1_ParameterReferenceInvalid, MessageName));
                case ValidationStatus.ValidationCode.ReferencedObjectMissing:
                    var results = project.GetAppNode(reference.NodeID).App.Results;
                    if (results == null || results.Count == 0)
                    {
                        return new ValidationStatus(ValidationStatus.ValidationCode.DefinedResourceEmpty, errors.T1_ParamCheck_TargetAppNotExecuted);
                    }
                    return new ValidationStatus(ValidationStatus.ValidationCode.ReferencedObjectMissing, errors.T_ReqiredTableMissing);
            }
            if (reference is PropertyReference property
                && property.GetCorrespondingResult(project)?.DataObject is TableReferenceDataObject table
                && project.Database != null && !project.Database.TableExists(table.TableName))
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.ReferencedObjectMissing, errors.T_ReqiredTableMissing);
            }
            return status;
        }

        #region Assigning from strings (for the kinds that implement IAssignableFromString)

        /// <summary>
        /// The entries of a list value; an empty delimiter is refused, empty entries are dropped.
        /// </summary>
        protected static List<string> SplitList(string listValue, string listDelimiter)
        {
            if (string.IsNullOrEmpty(listDelimiter))
            {
                throw new OAException(Application.LanguageHandler.AllText.Messages.Errors.T_ParameterListDelimiterEmpty, 100);
            }
            return (listValue ?? string.Empty).Split(listDelimiter, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Parses every text first and then adds one value assignment per text. A text that does
        /// not parse or fit, or more texts than MaxAssignments, are refused with an OAException
        /// and nothing is assigned.
        /// </summary>
        protected void AssignFromStrings(List<string> texts, Project project, Func<string, object> parse)
        {
            var errors = Application.LanguageHandler.AllText.Messages.Errors;
            if (texts.Count + (Assignments?.Count ?? 0) > MaxAssignments)
            {
                throw new OAException(string.Format(errors.T2_ParameterMaxAssignments, MessageName, MaxAssignments), 100);
            }
            List<object> values = new List<object>();
            foreach (string text in texts)
            {
                object value;
                try
                {
                    value = parse(text);
                }
                catch (Exception ex) when (ex is FormatException or OverflowException or ArgumentException)
                {
                    throw new OAException(string.Format(errors.T1_DataObjectInvalidValue, text), 100, ex);
                }
                if (!IsValidValue(value))
                {
                    throw new OAException(string.Format(errors.T1_DataObjectInvalidValue, text), 100);
                }
                values.Add(value);
            }
            foreach (object value in values)
            {
                ValueAssignment assignment = new ValueAssignment(this, project);
                assignment.DataObject.Value = value;
            }
        }

        #endregion
    }
}
