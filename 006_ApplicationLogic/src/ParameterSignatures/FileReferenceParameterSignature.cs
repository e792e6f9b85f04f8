/*
 * Declares a file or folder path parameter that can be assigned from command-line strings. Each
 * AssignFrom method passes its texts to the base AssignFromStrings with ParsePath, which keeps
 * each text unchanged. IsValidValue then refuses null, empty or whitespace-only paths, so one
 * blank entry makes the whole call throw before anything is assigned.
 */
using ApplicationLogic.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// A file or folder parameter (FileReferenceDataObject holding the path as given; relative
    /// paths are resolved when a script reads them).
    /// </summary>
    [Serializable]
    public class FileReferenceParameterSignature : BaseParameterSignature, IAssignableFromString
    {
        [XmlIgnore]
        public override Type DataObjectType => typeof(FileReferenceDataObject);

        public FileReferenceParameterSignature()
        {
        }

        protected override bool IsValidValue(object value)
        {
            return value is string path && !string.IsNullOrWhiteSpace(path);
        }

        private static object ParsePath(string text)
        {
            return text ?? throw new ArgumentNullException(nameof(text));
        }

        public void AssignFromString(string value, Project project, CultureInfo? cult = null)
        {
            // The culture is ignored, because a path is taken as it is.
            AssignFromStrings(new List<string> { value }, project, ParsePath);
        }

        /// <summary>A path has no format: the culture and format are not used.</summary>
        public void AssignFromStringParseExact(string value, Project project, CultureInfo cult, string formatString)
        {
            AssignFromStrings(new List<string> { value }, project, ParsePath);
        }

        public void AssignFromStringList(string listValue, string listDelimiter, Project project, CultureInfo? cult = null)
        {
            // SplitList throws on an empty delimiter and drops empty entries, so "a;;b" with ";"
            // gives two paths. An entry of only spaces stays in the list and is then refused.
            AssignFromStrings(SplitList(listValue, listDelimiter), project, ParsePath);
        }

        public void AssignFromStringListParseExact(string listValue, string listDelimiter, Project project, CultureInfo cult, string formatString)
        {
            AssignFromStrings(SplitList(listValue, listDelimiter), project, ParsePath);
        }
    }
}
