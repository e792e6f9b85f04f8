/*
 * Record holding file name patterns plus folder-only and file-must-exist flags.
 */
namespace TelraDor.Contracts;

using System.Collections.Generic;

public sealed record OaxFileReferenceContract(
    List<string> FilePatterns,
    bool FolderOnly,
    bool FileHasToExist);
