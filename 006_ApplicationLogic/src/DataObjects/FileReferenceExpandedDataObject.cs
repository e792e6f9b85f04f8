using System;
using System.IO;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// A file reference handed to a script: its path with environment variables expanded and,
    /// when relative, resolved against the project's working directory (if it exists) or else the
    /// project file's folder; without either it stays as given.
    /// </summary>
    [Serializable]
    public class FileReferenceExpandedDataObject : FileReferenceDataObject
    {
        [XmlIgnore]
        public Project Project { get; set; }

        public FileReferenceExpandedDataObject()
        {
        }

        public FileReferenceExpandedDataObject(Project project)
        {
            Project = project;
        }

        public override object Value
        {
            get => Expand(base.Value as string) ?? base.Value;
            set => base.Value = value;
        }

        private string Expand(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }
            path = Helper.StringHelper.ExpandEnvironmentVariablesXPlat(path.Trim()).Replace('\\', Path.DirectorySeparatorChar);
            if (Path.IsPathFullyQualified(path) || Project == null)
            {
                return path;
            }
            string workingDirectory = Project.ProjectWorkingDirectory?.Trim();
            if (!string.IsNullOrEmpty(workingDirectory) && Path.IsPathFullyQualified(workingDirectory) && Directory.Exists(workingDirectory))
            {
                return Path.GetFullPath(path, workingDirectory);
            }
            string projectFile = Project.ProjectSaveFilePath?.Trim();
            if (!string.IsNullOrEmpty(projectFile) && Path.IsPathFullyQualified(projectFile))
            {
                return Path.GetFullPath(path, Path.GetDirectoryName(projectFile));
            }
            return path;
        }
    }
}
