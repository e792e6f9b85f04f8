using System;

namespace ApplicationLogic.ResourcePools.Entries
{
    /// <summary>
    /// Represents a document file that is visible in the resource tree and can be inserted via the context menu.
    /// </summary>
    public class DocumentResourceFile : BaseResourceFile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentResourceFile"/> class.
        /// </summary>
        /// <param name="file">The full file path.</param>
        /// <param name="parent">The parent folder.</param>
        public DocumentResourceFile(string file, BaseResourceFolder parent)
            : base(file, parent)
        {
        }

        /// <summary>
        /// Gets the image key used when displaying this resource in the tree.
        /// </summary>
        /// <returns>The image key.</returns>
        public override string GetImageKey()
        {
            // Extensions are compared case-insensitively, so ".XLSX" gets the same key as ".xlsx";
            // any extension not listed falls back to the table icon.
            switch (Extension.ToLower())
            {
                case ".xlsx":
                    return "excel";
                case ".txt":
                    return "document_text";
                case ".csv":
                    return "document_csv";
                // Each extension here also has a case in InsertKind below, so keep both switches
                // in step when adding one.
                case ".hfpf":
                    return "dorvitec_file";
                case ".oars":
                    return "application";
                default:
                    return "table";
            }
        }

        /// <summary>
        /// Gets the insert behavior for the resource.
        /// </summary>
        public override ResourceInsertKind InsertKind =>
            Extension.ToLowerInvariant() switch
            {
                ".xlsx" => ResourceInsertKind.ExcelImport,
                ".txt" or ".csv" => ResourceInsertKind.TextImport,
                ".hfpf" => ResourceInsertKind.DorvitecImport,
                ".oars" => ResourceInsertKind.ResourceTable,
                _ => ResourceInsertKind.NotInsertable
            };
    }
}
