/*
 * Immutable record pairing file patterns with folder-only and must-exist flags.
 */
using System.Collections.Generic;

namespace ApplicationLogic.Apps
{
    public sealed record AppFileReferenceDto(List<string> FilePatterns, bool FolderOnly, bool FileHasToExist);
}
