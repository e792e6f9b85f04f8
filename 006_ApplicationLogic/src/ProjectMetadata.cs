/*
 * Holds serialized project version metadata and a numeric comparison of dotted version strings,
 * plus ParameterCustomization, a pair of optional name and description overrides. CompareVersions
 * parses up to three numeric parts from each string and compares major, then minor, then revision.
 * A ParameterCustomization comes either from a parameter signature or from the shared EMPTY
 * instance, and Combine merges two of them field by field.
 */
using System;

namespace ApplicationLogic
{
	[Serializable]
	public class ProjectMetadata
	{

		public string ProjectVersion { get; set; }
		public string MinimalProgramVersionRequired { get; set; }
		public string CreatedUnderProgramVersion { get; set; }
		public string CultureName { get; set; }

		/// <summary>
		/// Compares two versionstrings in the format: "#.#(.#)" 
		/// </summary>
		/// <remarks>
		///		# Stands for any numeral (0-9)
		///     () Stands for optional arguments
		///     e.g. currentVersion="1.1" otherVersion="1.4"  -> -1
		/// </remarks>
		/// <param name="currentVersion"></param>
		/// <param name="otherVersion"></param>
		/// <returns>0: both are equal -1: cur\ent less than other +1 currentVersion is greater then other</returns>
		public static int CompareVersions(string currentVersion, string otherVersion)
		{
			if (currentVersion == null && otherVersion == null)
			{
				return 0;//Both null Equal
			}
			else if (currentVersion == null)
			{
				return -1;//currentVersion is less
			}
			else if (otherVersion == null)
			{
				return 1; // otherVersion is less
			}
			else
			{
				// Current version analysis
				var versTokens = currentVersion.Split(".");
				int curMayorVersion = 0;
				int curMinorVersion = 0;
				int curRevisionVersion = 0;
				if (versTokens.Length == 1)
				{
					curMayorVersion = int.Parse(versTokens[0]);
				}
				else if (versTokens.Length == 2)
				{
					curMayorVersion = int.Parse(versTokens[0]);
					curMinorVersion = int.Parse(versTokens[1]);
				}
				else if (versTokens.Length > 2)
				{
					curMayorVersion = int.Parse(versTokens[0]);
					curMinorVersion = int.Parse(versTokens[1]);
					curRevisionVersion = int.Parse(versTokens[2]);
				}

				// Other Version analysis
				versTokens = otherVersion.Split(".");
				int othMayorVersion = 0;
				int othMinorVersion = 0;
				int othRevisionVersion = 0;
				if (versTokens.Length == 1)
				{
					othMayorVersion = int.Parse(versTokens[0]);
				}
				else if (versTokens.Length == 2)
				{
					othMayorVersion = int.Parse(versTokens[0]);
					othMinorVersion = int.Parse(versTokens[1]);
				}
				else if (versTokens.Length > 2)
				{
					othMayorVersion = int.Parse(versTokens[0]);
					othMinorVersion = int.Parse(versTokens[1]);
					othRevisionVersion = int.Parse(versTokens[2]);
				}

				if (curMayorVersion > othMayorVersion)
				{
					return 1;
				}
				else if (curMayorVersion == othMayorVersion)
				{
					if (curMinorVersion > othMinorVersion)
					{
						return 1;
					}
					else if (curMinorVersion == othMinorVersion)
					{
						if (curRevisionVersion > othRevisionVersion)
						{
							return 1;
						}
						else if (curRevisionVersion == othRevisionVersion)
						{
							return 0;
						}
						else
						{
							return -1;
						}
					}
					else
					{
						return -1;
					}
				}
				else
				{
					return -1;
				}

			}

		}

	}

	[Serializable]
	public class ParameterCustomization
	{
		/// <summary>
		/// Shared instance with both fields null; of(null) returns this same object rather than a
		/// new one.
		/// </summary>
		public static ParameterCustomization EMPTY = new ParameterCustomization();

		public string? CustomName { get; set; }
		public string? CustomDescription { get; set; }

		public ParameterCustomization(string? customName, string? customDescription)
		{
			this.CustomName = customName;
			this.CustomDescription = customDescription;
		}

		/// <summary>
		/// Copies the parameter's DisplayName and DescriptionLocalized; a null parameter gives
		/// EMPTY.
		/// </summary>
		public static ParameterCustomization of(ParameterSignatures.BaseParameterSignature parameter)
		{
			if (parameter == null)
			{
				return ParameterCustomization.EMPTY;
			}
			else
			{
				return new ParameterCustomization(parameter.DisplayName, parameter.DescriptionLocalized);
			}
		}

		protected ParameterCustomization()
		{
		}

		/// <summary>
		/// Only null counts as missing, so empty strings make the customization non-empty.
		/// </summary>
		public bool isEmpty()
		{
			return CustomName == null && CustomDescription == null;
		}

		/// <summary>
		/// For each field, first wins unless it is null. E.g. first (null, "D1") and second ("N2",
		/// "D2") give ("N2", "D1"). The result is always a new object, and both arguments must be
		/// non-null.
		/// </summary>
		public static ParameterCustomization Combine(ParameterCustomization first, ParameterCustomization second)
		{
			return new ParameterCustomization
			{
				CustomName = first.CustomName ?? second.CustomName,
				CustomDescription = first.CustomDescription ?? second.CustomDescription
			};
		}
	}
}
