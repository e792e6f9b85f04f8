/*
 * Plain data holder: a path, source and target project versions, and a creation version, all
 * defaulting to empty.
 */
namespace ApplicationLogic
{
	public class ProjectConversionInfo
	{
		public string Path { get; set; } = string.Empty;
		public string ProjectVersionFrom { get; set; } = string.Empty;
		public string ProjectVersionTo { get; set; } = string.Empty;
		public string CreatedUnderOAxVersion { get; set; } = string.Empty;
	}
}
