using System;
using ApplicationLogic.ResourcePools.Entries;

namespace TelraDor {
   // One row of a schema resource listing: a plain folder or a pooled resource.
   public sealed record OaxResourcePoolRow(int BaseIndex, string FolderPath, bool IsFolder, string Name, string Type, long? SizeBytes, ResourceInsertKind? InsertKind);
}
