/*
 * Holds one static string array shared within the assembly; it stays null until assigned.
 */
namespace ApplicationLogic
{
	internal class ProjectPropertyWrapper_GlobalVars
	{
		internal static string[] _ListProjectCultureInfoName;
	}
}
