/*
 * Exposes project settings to a property grid and describes how individual results are exported to
 * files. ProjectPropertyWrapper checks culture names against a whitelist taken from the system
 * settings and normalises the working directory before passing either to the project. Its
 * constructor also publishes that whitelist into a static list, which CultureInfoNameConverter
 * offers as the only selectable values, so a wrapper has to exist before the converter is asked.
 * The XML-serializable export setups resolve a target file path from a custom name and directory
 * or from the project's folders, and each subclass supplies its own extension and extra tooltip
 * lines. The chart options wrapper edits a clone of a chart setup and hides Size unless the chosen
 * type uses it, while the size converter shows enum names such as Medium_1280x800 as "1280 x 800".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using CsvHelper;

namespace ApplicationLogic;

public class ProjectPropertyWrapper
{
	private Project _project;

	private OAAppFrame.Settings.SystemSettings _settings;

	/// <summary>
	/// Whitelisted culture names plus the empty string, kept sorted and free of duplicates; the
	/// setter below accepts only members of this set.
	/// </summary>
	private SortedSet<string> _projectCultureNames = [];

	[Category("General")]
	[Attributes.LocalizedDisplayName("T_ProjectCultureInfoName")]
	[Localizable(true)]
	[TypeConverter(typeof(CultureInfoNameConverter))]
	public string ProjectCultureInfoName
	{
		// Whitespace-only stored names are reported as empty so the grid never shows a
		// blank-but-not-empty value.
		get
		{
			if (!string.IsNullOrWhiteSpace(_project.ProjectCultureInfoName))
			{
				return _project.ProjectCultureInfoName;
			}
			return string.Empty;
		}
		set
		{
			// An empty or whitespace value clears the project culture. Otherwise the trimmed name
			// must be whitelisted and must resolve through GetCultureInfo, which throws for
			// unknown names.
			if (!string.IsNullOrWhiteSpace(value))
			{
				if (_projectCultureNames.Contains(value.Trim()))
				{
					// The catch wraps any failure in this block, including one raised by
					// SetCultureInfo, into OAException code 100 with the "no culture info found"
					// text.
					try
					{
						string cultureName = value.Trim();
						System.Globalization.CultureInfo.GetCultureInfo(cultureName);
						_project.SetCultureInfo(cultureName);
					}
					catch
					{
						throw new Exceptions.OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_NoCultureInfoFound, value), 100, null);
					}
				}
				else
				{
					// A name outside the whitelist is rejected with a different message, before
					// any culture lookup is attempted.
					throw new Exceptions.OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_InvalidCultureInfoName, value), 100, null);
				}
			}
			else
			{
				_project.SetCultureInfo(string.Empty);
			}
		}
	}

	[Category("General")]
	[Attributes.LocalizedDisplayName("T_ProjectWorkingDirectory")]
	[Localizable(true)]
	public string ProjectWorkingDirectory
	{
		get
		{
			return _project.ProjectWorkingDirectory;
		}
		set
		{
			// Invalid input never throws here: anything that is not an existing absolute directory
			// silently clears the working directory.
			if (!string.IsNullOrEmpty(value))
			{
				string path = value.Trim();
				// Trailing separators are stripped, so "/data/proj/" becomes "/data/proj". A bare
				// root such as "/" trims to "", and "C:\" trims to "C:". Neither is fully
				// qualified, so both clear the setting.
				path = path.Trim().TrimEnd(Path.DirectorySeparatorChar);
				path = path.Trim().TrimEnd(Path.AltDirectorySeparatorChar);
				// Only an absolute path to an existing directory is kept, and it is stored in
				// normalised GetFullPath form.
				if (Path.IsPathFullyQualified(path.Trim()) && Directory.Exists(Path.GetFullPath(path.Trim())))
				{
					_project.SetWorkingDirectory(Path.GetFullPath(path.Trim()));
				}
				else
				{
					_project.SetWorkingDirectory(string.Empty);
				}
			}
			else
			{
				_project.SetWorkingDirectory(string.Empty);
			}
		}
	}

	[Category("Meta")]
	[Attributes.LocalizedDisplayName("T_ProjectFilePath")]
	[Localizable(true)]
	public string ProjectFilePath => _project.ProjectSaveFilePath;

	[Category("Meta")]
	[Attributes.LocalizedDisplayName("T_ProjectDatabasePath")]
	[Localizable(true)]
	public string ProjectDatabasePath => _project.Database.GetDatabaseLocation();

	[Category("Meta")]
	[Attributes.LocalizedDisplayName("T_CreatedUnderProgramVersion")]
	[Localizable(true)]
	public string CreatedUnderProgramVersion => _project.CreatedUnderProgramVersion;

	[Category("Meta")]
	[Attributes.LocalizedDisplayName("T_MinimalProgramVersionRequired")]
	[Localizable(true)]
	public string MinimalProgramVersionRequired => _project.MinimalProgramVersionRequired;

	[Category("Meta")]
	[Attributes.LocalizedDisplayName("T_LastSaveUserName")]
	[Localizable(true)]
	public string LastSaveUserName => _project.LastSaveUserName;

	[Category("Meta")]
	[Attributes.LocalizedDisplayName("T_LastSaveDateTime")]
	[Localizable(true)]
	public string LastSaveDateTime
	{
		get
		{
			// A tick count of zero or below means the project was never saved and shows "-".
			// Otherwise the timestamp is formatted with the current culture.
			if (_project.LastSaveTicks > 0)
			{
				DateTime dateTime = new DateTime(_project.LastSaveTicks);
				return dateTime.ToString();
			}
			return "-";
		}
	}

	/// <summary>
	/// Copies the settings whitelist and adds the empty string so the user can pick "no culture".
	/// It then overwrites the static list that every CultureInfoNameConverter reads, so the most
	/// recently built wrapper decides what the grid offers.
	/// </summary>
	public ProjectPropertyWrapper(Project pHndl)
	{
		_project = pHndl;
		_settings = pHndl.Application.SystemSettings;
		foreach (string item in _settings.GetRuntimeCultureInfoNamesWhiteList())
		{
			_projectCultureNames.Add(item);
		}
		_projectCultureNames.Add(string.Empty);
		ProjectPropertyWrapper_GlobalVars._ListProjectCultureInfoName = _projectCultureNames.ToArray();
	}
}

/// <summary>
/// Turns the culture property into a drop-down. Exclusive standard values mean the grid offers only
/// the listed names rather than free text.
/// </summary>
public class CultureInfoNameConverter : StringConverter
{
	public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
	{
		return true;
	}

	public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
	{
		return true;
	}

	public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
	{
		return new StandardValuesCollection(ProjectPropertyWrapper_GlobalVars._ListProjectCultureInfoName);
	}
}

/// <summary>
/// The XmlInclude list lets XmlSerializer write and read the derived setup types through references
/// typed as this base class.
/// </summary>
[Serializable]
[XmlInclude(typeof(ProjectResultExportSetupFile))]
[XmlInclude(typeof(ProjectResultExportSetupTable))]
[XmlInclude(typeof(ProjectResultExportSetupChart))]
[XmlInclude(typeof(ProjectResultExportSetupText))]
public abstract class ProjectResultExportSetupBase
{
	/// <summary>
	/// Lazily filled by GetWrittenFileInfo. Once set, it is returned without checking the disk
	/// again, so size and timestamp come from this FileInfo object.
	/// </summary>
	[XmlIgnore]
	private FileInfo? _fileWrittenInfoCache;

	public PropertyReference? ResultReference { get; set; }

	public string? CustomExportTarget_Name { get; set; }

	public string? CustomExportTarget_Directory { get; set; }

	public string? Description { get; set; }

	public DateTime LastModified_TimeStamp { get; set; }

	public string? LastModified_User { get; set; }

	public bool CompressAfterExport { get; set; }

	/// <summary>
	/// Reports 0 when no written file is known or the file no longer exists.
	/// </summary>
	[XmlIgnore]
	public long FileWritten_Size
	{
		get
		{
			if (FileWrittenInfo != null)
			{
				return FileWrittenInfo.Length;
			}
			return 0L;
		}
	}

	[XmlIgnore]
	public DateTime FileWritten_TimeStamp
	{
		get
		{
			if (FileWrittenInfo != null)
			{
				return FileWrittenInfo.LastWriteTime;
			}
			return DateTime.MinValue;
		}
	}

	/// <summary>
	/// Not serialized. Assigning it directly leaves any cached FileInfo in place;
	/// SetWrittenFileInfo updates the path and the cache together.
	/// </summary>
	[XmlIgnore]
	public string? FileWrittenPath { get; set; }

	[XmlIgnore]
	public bool ExportError { get; set; }

	[XmlIgnore]
	public FileInfo? FileWrittenInfo => GetWrittenFileInfo();

	/// <summary>
	/// Tries, in order: the live result's DisplayName, then a non-blank DisplayName from the
	/// project's layout dictionary, then the reference's ItemID. It returns null when the reference
	/// is missing or null-valued, or when all three fail.
	/// </summary>
	public string? GetDisplayName(Project project)
	{
		if (ResultReference != null && !ResultReference.IsNullReference)
		{
			BaseResult? correspondingResult = ResultReference.GetCorrespondingResult(project);
			if (correspondingResult != null)
			{
				return correspondingResult.DisplayName;
			}
			if (project.ProjectResultLayoutDict != null && project.ProjectResultLayoutDict.Count > 0)
			{
				string layoutKey = ResultReference.ToString();
				if (!string.IsNullOrWhiteSpace(layoutKey))
				{
					// The layout lookup uses the trimmed, lower-cased reference string as its key;
					// a blank key is used unchanged.
					layoutKey = layoutKey.Trim().ToLower();
				}
				if (project.ProjectResultLayoutDict.ContainsKey(layoutKey) && !string.IsNullOrWhiteSpace(project.ProjectResultLayoutDict[layoutKey].DisplayName))
				{
					return project.ProjectResultLayoutDict[layoutKey].DisplayName.Trim();
				}
			}
			if (!string.IsNullOrWhiteSpace(ResultReference.ItemID))
			{
				return ResultReference.ItemID.Trim();
			}
		}
		return null;
	}

	/// <summary>
	/// Builds tooltip text line by line: description block, user, timestamp, compression flag, then
	/// details of the written file if one exists. The lines are joined with CRLF and trimmed,
	/// giving an empty string when nothing applies.
	/// </summary>
	public virtual string? GetMetaDataInfo(Project project, BaseResult res)
	{
		List<string> list = [];
		if (!string.IsNullOrWhiteSpace(Description))
		{
			list.Add(Application.LanguageHandler.AllText.Labels.T_Description + ":");
			list.Add(Description.Trim());
			list.Add(string.Empty);
		}
		if (!string.IsNullOrWhiteSpace(LastModified_User))
		{
			list.Add(LastModified_User.Trim());
		}
		if (LastModified_TimeStamp != DateTime.MinValue)
		{
			list.Add(LastModified_TimeStamp.ToString("dd.MM.yyyy HH:mm:ss"));
		}
		if (CompressAfterExport)
		{
			list.Add("CompressAfterExport=TRUE");
		}
		// Reading FileWrittenInfo may touch the disk on first use through GetWrittenFileInfo.
		if (FileWrittenInfo != null)
		{
			list.Add(string.Empty);
			list.Add(Application.LanguageHandler.AllText.ToolTips.T_ProjectResultExportFileWrittenInfo);
			list.Add(string.Empty);
			list.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportFileWrittenInfoPath, FileWrittenInfo.FullName));
			list.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportFileWrittenInfoTimestamp, FileWrittenInfo.LastWriteTime));
			list.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportFileWrittenInfoSize, Helper.StringHelper.GetFileSizeString(FileWrittenInfo.Length)));
		}
		if (list.Count > 0)
		{
			return string.Join("\r\n", list).Trim();
		}
		return string.Empty;
	}

	/// <summary>
	/// The file name comes from CustomExportTarget_Name, otherwise from the result's DisplayName,
	/// otherwise "UNKNOWN". The folder comes from CustomExportTarget_Directory, then the working
	/// directory, then the save file's folder if it exists. For example, with no custom name,
	/// DisplayName "Load curve", working directory "/data/proj" and a PNG chart compressed after
	/// export, the result is "/data/proj/Load curve.png.zip".
	/// </summary>
	public string? GetResolvedTargetFilePath(Project project, BaseResult res)
	{
		if (project != null && res != null)
		{
			try
			{
				string fileName = ((!string.IsNullOrWhiteSpace(CustomExportTarget_Name)) ? CustomExportTarget_Name.Trim() : res.DisplayName);
				string folderPath = null;
				if (!string.IsNullOrWhiteSpace(fileName))
				{
					fileName = fileName.Trim();
				}
				else
				{
					fileName = "UNKNOWN";
				}
				if (!string.IsNullOrWhiteSpace(CustomExportTarget_Directory))
				{
					folderPath = CustomExportTarget_Directory.Trim();
				}
				else if (!string.IsNullOrWhiteSpace(project.ProjectWorkingDirectory))
				{
					folderPath = project.ProjectWorkingDirectory.Trim();
				}
				else if (!string.IsNullOrWhiteSpace(project.ProjectSaveFilePath) && Directory.Exists(Path.GetDirectoryName(project.ProjectSaveFilePath)))
				{
					folderPath = Path.GetDirectoryName(project.ProjectSaveFilePath).Trim();
				}
				// With no candidate folder at all, the method falls through to the final null.
				if (!string.IsNullOrWhiteSpace(folderPath))
				{
					folderPath = GetResolvedTargetFolderPath(project, folderPath);
					if (string.IsNullOrWhiteSpace(folderPath))
					{
						return null;
					}
					return Path.Combine(folderPath, fileName + GetExtension());
				}
			}
			catch
			{
				return null;
			}
		}
		return null;
	}

	public virtual string GetExtension()
	{
		return string.Empty;
	}

	/// <summary>
	/// Expands environment variables and converts backslashes to the platform separator. A relative
	/// path is anchored at the working directory if that is absolute and exists, otherwise at the
	/// save file's folder. If neither applies, a relative path gives null. For example,
	/// "exports\sub" with working directory "/data/proj" on Linux gives "/data/proj/exports/sub".
	/// The resulting folder itself is not checked for existence.
	/// </summary>
	public string? GetResolvedTargetFolderPath(Project project, string path)
	{
		if (project != null && !string.IsNullOrWhiteSpace(path))
		{
			path = Helper.StringHelper.ExpandEnvironmentVariablesXPlat(path.Trim());
			path = path.Replace('\\', Path.DirectorySeparatorChar);
			if (!Path.IsPathFullyQualified(path) && !string.IsNullOrEmpty(project.ProjectWorkingDirectory) && Path.IsPathFullyQualified(project.ProjectWorkingDirectory.Trim()) && Directory.Exists(project.ProjectWorkingDirectory.Trim()))
			{
				path = Path.GetFullPath(path, project.ProjectWorkingDirectory.Trim());
			}
			else if (!Path.IsPathFullyQualified(path) && !string.IsNullOrEmpty(project.ProjectSaveFilePath) && Path.IsPathFullyQualified(project.ProjectSaveFilePath.Trim()) && Directory.Exists(Path.GetDirectoryName(project.ProjectSaveFilePath.Trim())))
			{
				path = Path.GetFullPath(path, Path.GetDirectoryName(project.ProjectSaveFilePath.Trim()));
			}
			else
			{
				if (!Path.IsPathFullyQualified(path))
				{
					return null;
				}
				path = Path.GetFullPath(path);
			}
			return path;
		}
		return null;
	}

	/// <summary>
	/// A cached FileInfo wins. Otherwise one is created only if the recorded file exists, so a
	/// missing file returns null and is looked up again on the next call.
	/// </summary>
	public FileInfo? GetWrittenFileInfo()
	{
		if (_fileWrittenInfoCache != null)
		{
			return _fileWrittenInfoCache;
		}
		if (!string.IsNullOrWhiteSpace(FileWrittenPath) && File.Exists(FileWrittenPath.Trim()))
		{
			_fileWrittenInfoCache = new FileInfo(FileWrittenPath.Trim());
		}
		return _fileWrittenInfoCache;
	}

	/// <summary>
	/// Records the path only if the file exists; any other input clears both the path and the
	/// cached info.
	/// </summary>
	public void SetWrittenFileInfo(string? filePath)
	{
		if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath.Trim()))
		{
			FileWrittenPath = filePath.Trim();
			_fileWrittenInfoCache = new FileInfo(FileWrittenPath);
		}
		else
		{
			FileWrittenPath = null;
			_fileWrittenInfoCache = null;
		}
	}
}
[Serializable]
public class ProjectResultExportSetupChart : ProjectResultExportSetupBase
{
	public ProjectResultExportSetupChartType Type { get; set; }

	public ProjectResultExportSetupChartSize Size { get; set; } = ProjectResultExportSetupChartSize.Medium_1280x800;

	/// <summary>
	/// Maps each chart type to its extension and appends ".zip" when compressing. A type not listed
	/// gives just "" or ".zip".
	/// </summary>
	public override string GetExtension()
	{
		string extension = string.Empty;
		switch (Type)
		{
		case ProjectResultExportSetupChartType.JSON:
			extension = ".json";
			break;
		case ProjectResultExportSetupChartType.CSV:
			extension = ".csv";
			break;
		case ProjectResultExportSetupChartType.PNG:
			extension = ".png";
			break;
		case ProjectResultExportSetupChartType.ContainerFile:
			extension = ".hfpchart";
			break;
		}
		return extension + (CompressAfterExport ? ".zip" : string.Empty);
	}

	/// <summary>
	/// Adds the extension and chart type to the base text, plus the pixel size for types that
	/// render an image, and the resolved target path when one can be computed.
	/// </summary>
	public override string? GetMetaDataInfo(Project project, BaseResult res)
	{
		string metaDataInfo = base.GetMetaDataInfo(project, res);
		List<string> list = [];
		if (!string.IsNullOrWhiteSpace(metaDataInfo))
		{
			list.Add(metaDataInfo);
		}
		list.Add(string.Empty);
		list.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoExtension, GetExtension()));
		list.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoType, Type));
		if (Type == ProjectResultExportSetupChartType.PNG || Type == ProjectResultExportSetupChartType.ContainerFile)
		{
			list.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoPNGSize, Size));
		}
		string resolvedTargetFilePath = GetResolvedTargetFilePath(project, res);
		if (!string.IsNullOrWhiteSpace(resolvedTargetFilePath))
		{
			list.Add(string.Empty);
			list.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoTargetPath, resolvedTargetFilePath));
		}
		if (list.Count > 0)
		{
			return string.Join("\r\n", list).Trim();
		}
		return string.Empty;
	}
}
[Serializable]
public class ProjectResultExportSetupFile : ProjectResultExportSetupBase
{
	public string? FilePath { get; set; }

	/// <summary>
	/// The extension is taken from FilePath, so "report.xlsx" with compression gives ".xlsx.zip".
	/// With no FilePath the result is empty even when compression is on.
	/// </summary>
	public override string GetExtension()
	{
		if (!string.IsNullOrWhiteSpace(FilePath))
		{
			return Path.GetExtension(FilePath).Trim() + (CompressAfterExport ? ".zip" : string.Empty);
		}
		return string.Empty;
	}

	public override string? GetMetaDataInfo(Project project, BaseResult res)
	{
		string metaDataInfo = base.GetMetaDataInfo(project, res);
		List<string> list = [];
		if (!string.IsNullOrWhiteSpace(metaDataInfo))
		{
			list.Add(metaDataInfo);
		}
		list.Add(string.Empty);
		if (!string.IsNullOrWhiteSpace(GetExtension()))
		{
			list.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoExtension, GetExtension().Trim()));
		}
		string resolvedTargetFilePath = GetResolvedTargetFilePath(project, res);
		if (!string.IsNullOrWhiteSpace(resolvedTargetFilePath))
		{
			list.Add(string.Empty);
			list.Add(string.Format(Application.LanguageHandler.AllText.ToolTips.T1_ProjectResultExportMetaInfoTargetPath, resolvedTargetFilePath));
		}
		if (list.Count > 0)
		{
			return string.Join("\r\n", list).Trim();
		}
		return string.Empty;
	}
}
/// <summary>
/// Grid-facing editor for chart export options. It works on a private clone, so changes reach the
/// original only if the caller takes Setup back.
/// </summary>
public class ProjectResultExportOptionsWrapperChart : ICustomTypeDescriptor, INotifyPropertyChanged
{
	private ProjectResultExportSetupChart _setup;

	[Browsable(false)]
	public ProjectResultExportSetupChart Setup => _setup;

	public ProjectResultExportSetupChartType Type
	{
		get
		{
			return _setup.Type;
		}
		set
		{
			_setup.Type = value;
			// Types other than PNG and ContainerFile do not use a size, so the size is reset to
			// the default. The change notification lets a bound grid query the properties again
			// and show or hide Size.
			if (value != ProjectResultExportSetupChartType.PNG && value != ProjectResultExportSetupChartType.ContainerFile)
			{
				_setup.Size = ProjectResultExportSetupChartSize.Medium_1280x800;
			}
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Type"));
		}
	}

	public ProjectResultExportSetupChartSize Size
	{
		get
		{
			return _setup.Size;
		}
		set
		{
			// No change event is raised here, because changing Size does not alter which
			// properties are visible.
			_setup.Size = value;
		}
	}

	public event PropertyChangedEventHandler? PropertyChanged;
	public ProjectResultExportOptionsWrapperChart(ProjectResultExportSetupChart setup)
	{
		// Editing a copy made by CloneFactory means that discarding the wrapper leaves the passed
		// setup untouched.
		_setup = Helper.CloneFactory<ProjectResultExportSetupChart>.GetClone(setup);
	}

	AttributeCollection ICustomTypeDescriptor.GetAttributes()
	{
		return TypeDescriptor.GetAttributes(this, noCustomTypeDesc: true);
	}

	string ICustomTypeDescriptor.GetClassName()
	{
		return TypeDescriptor.GetClassName(this, noCustomTypeDesc: true);
	}

	string ICustomTypeDescriptor.GetComponentName()
	{
		return TypeDescriptor.GetComponentName(this, noCustomTypeDesc: true);
	}

	TypeConverter ICustomTypeDescriptor.GetConverter()
	{
		return TypeDescriptor.GetConverter(this, noCustomTypeDesc: true);
	}

	EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
	{
		return TypeDescriptor.GetDefaultEvent(this, noCustomTypeDesc: true);
	}

	PropertyDescriptor? ICustomTypeDescriptor.GetDefaultProperty()
	{
		return TypeDescriptor.GetDefaultProperty(this, noCustomTypeDesc: true);
	}

	object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
	{
		return TypeDescriptor.GetEditor(this, editorBaseType, noCustomTypeDesc: true);
	}

	EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
	{
		return TypeDescriptor.GetEvents(this, noCustomTypeDesc: true);
	}

	EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[]? attributes)
	{
		return TypeDescriptor.GetEvents(this, attributes, noCustomTypeDesc: true);
	}

	PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
	{
		// Delegates to the filtered overload so both ways of asking hide Size in the same cases.
		return ((ICustomTypeDescriptor)this).GetProperties(null);
	}

	PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[]? attributes)
	{
		// The noCustomTypeDesc flag reads the plain reflected properties; calling back through
		// this descriptor would recurse.
		PropertyDescriptorCollection propertyDescriptorCollection = TypeDescriptor.GetProperties(this, attributes, noCustomTypeDesc: true);
		if (_setup.Type == ProjectResultExportSetupChartType.PNG || _setup.Type == ProjectResultExportSetupChartType.ContainerFile)
		{
			return propertyDescriptorCollection;
		}
		// For chart types that produce no image, the Size descriptor is removed so the grid does
		// not offer it.
		return new PropertyDescriptorCollection(propertyDescriptorCollection.Cast<PropertyDescriptor>().Where((PropertyDescriptor p) => p.Name != "Size").ToArray());
	}

	/// <summary>
	/// Property descriptors act on this wrapper, whose setters then write through to the cloned
	/// setup.
	/// </summary>
	object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor? pd)
	{
		return this;
	}
}
public class ProjectResultExportSetupChartSizeConverter : EnumConverter
{
	/// <summary>
	/// Matches names made of a non-space prefix, an underscore and WIDTHxHEIGHT digits, capturing
	/// the two numbers.
	/// </summary>
	private static readonly Regex _sizePattern = new Regex("^\\S+_([0-9]+)x([0-9]+)$");

	public ProjectResultExportSetupChartSizeConverter()
		: base(typeof(ProjectResultExportSetupChartSize))
	{
	}

	/// <summary>
	/// "Medium_1280x800" becomes "1280 x 800"; names that do not fit the pattern are shown
	/// unchanged.
	/// </summary>
	private static string ToDisplayString(ProjectResultExportSetupChartSize value)
	{
		string name = Enum.GetName(typeof(ProjectResultExportSetupChartSize), value);
		Match match = _sizePattern.Match(name);
		if (match.Success)
		{
			return match.Groups[1].Value + " x " + match.Groups[2].Value;
		}
		return name;
	}

	public override object ConvertTo(ITypeDescriptorContext context, global::System.Globalization.CultureInfo culture, object value, Type destinationType)
	{
		if (destinationType == typeof(string) && value is ProjectResultExportSetupChartSize)
		{
			ProjectResultExportSetupChartSize size = (ProjectResultExportSetupChartSize)value;
			return ToDisplayString(size);
		}
		return base.ConvertTo(context, culture, value, destinationType);
	}

	/// <summary>
	/// Reverses ToDisplayString by formatting every enum value and returning the first exact match.
	/// A string that matches none, such as a raw enum name, is passed to EnumConverter.
	/// </summary>
	public override object ConvertFrom(ITypeDescriptorContext context, global::System.Globalization.CultureInfo culture, object value)
	{
		if (value is string text)
		{
			ProjectResultExportSetupChartSize[] sizes = (ProjectResultExportSetupChartSize[])Enum.GetValues(typeof(ProjectResultExportSetupChartSize));
			foreach (ProjectResultExportSetupChartSize result in sizes)
			{
				if (ToDisplayString(result) == text)
				{
					return result;
				}
			}
		}
		return base.ConvertFrom(context, culture, value);
	}
}
