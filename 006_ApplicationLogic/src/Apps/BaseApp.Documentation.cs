using ApplicationLogic.Licensing;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Scripting.ScriptTemplates;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using OAAppFrame.GeneralTypes;
using OAAppFrame.Licensing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace ApplicationLogic.Apps
{
    /// <summary>
    /// What an app tells about itself: its texts in a language, its documentation, its script
    /// sources and the check of its signature.
    /// </summary>
    public abstract partial class BaseApp
    {
        /// <summary>Item ids of the app's own texts in LocalizationItems.</summary>
        public const string NameItemID = "APP_NAME";
        public const string DescriptionItemID = "APP_DESCRIPTION";
        /// <summary>The keywords, one a line.</summary>
        public const string KeywordsItemID = "APP_KEYWORDS";
        /// <summary>A parameter's description is kept under its name with this suffix.</summary>
        public const string DescriptionItemSuffix = ".Description";
        /// <summary>The language id that asks for the app's own (authoring) texts.</summary>
        public const string AuthoringLanguageID = "dev";

        /// <summary>Signature check results (0 is a valid signature).</summary>
        public const int SignatureMissing = 7101;
        public const int SignatureVendorMissing = 7102;
        public const int SignatureNotVerified = 7103;
        public const int SignatureLegacyMismatch = 7104;

        private static readonly JsonSerializerOptions BundleJsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        };

        #region Localisation
        /// <summary>The text of the item in the loaded language, null when the app has none.</summary>
        public string GetLocalizationDisplayValue(string itemID)
        {
            return Lookup(LocalizationItems, Application.LanguageHandler?.LoadedLanguage, itemID);
        }

        /// <summary>The message of the key in the loaded language, null when the app has none.</summary>
        public string GetLocalizationMessageDisplayValue(string messageKey)
        {
            return Lookup(LocalizationMessages, Application.LanguageHandler?.LoadedLanguage, messageKey);
        }

        /// <summary>The app's name in the loaded language (else its own), with its version when asked.</summary>
        public string GetLocalizedAppDisplayName(bool withVersion)
        {
            string name = GetLocalizationDisplayValue(NameItemID) ?? Name;
            return withVersion ? $"{name} ({VersionString})" : name;
        }

        /// <summary>The keywords in the loaded language, else the app's own.</summary>
        public List<string> GetLocalizedAppKeywords()
        {
            return KeywordsIn(Application.LanguageHandler?.LoadedLanguage);
        }

        /// <summary>
        /// Name, version, description, category, role, keywords and parameters in the language
        /// (null, blank or "dev": the app's own texts; where a text is missing in the language,
        /// the app's own stands in).
        /// </summary>
        public AppDocumentationDto GetDocumentation(string language)
        {
            string lang = string.IsNullOrWhiteSpace(language) || string.Equals(language.Trim(), AuthoringLanguageID, StringComparison.OrdinalIgnoreCase) ? null : language;
            List<AppParameterDto> parameters = (ParameterSignatures ?? new List<BaseParameterSignature>())
                .Where(signature => signature != null)
                .Select(signature => ToParameterDto(signature, lang))
                .ToList();
            return new AppDocumentationDto(
                GlobalID,
                Lookup(LocalizationItems, lang, NameItemID) ?? Name,
                VersionString,
                Lookup(LocalizationItems, lang, DescriptionItemID) ?? Description,
                Category.ToString(),
                GetAppRole(),
                KeywordsIn(lang),
                parameters);
        }

        private List<string> KeywordsIn(string language)
        {
            string lines = Lookup(LocalizationItems, language, KeywordsItemID);
            if (lines != null)
            {
                return lines.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            }
            return new List<string>(Keywords ?? new List<string>());
        }

        private AppParameterDto ToParameterDto(BaseParameterSignature signature, string language)
        {
            AppColumnMappingDto columnMapping = signature is ColumnMappingParameterSignature mapping
                ? new AppColumnMappingDto(mapping.AllowedColumnType.ToString(), mapping.MinColumns, mapping.MaxColumns, mapping.CanFilter, mapping.CanAggregate, mapping.CanSort, mapping.IsImportMapping)
                : null;
            AppSignatureValueDto optionalValue = signature.OptionalValue == null
                ? null
                : new AppSignatureValueDto(signature.OptionalValue.Value?.ToString(), signature.OptionalValue.DisplayValue);
            return new AppParameterDto(
                signature.Name,
                Lookup(LocalizationItems, language, signature.Name) ?? signature.DisplayName ?? signature.Name,
                Lookup(LocalizationItems, language, signature.Name + DescriptionItemSuffix) ?? signature.Description,
                null,
                signature.IsOptional,
                signature.IsHidden,
                ParameterTypeName(signature),
                false,
                signature is ValueListParameterSignature binding && binding.OnlyAllowValuesFromValueList,
                ((signature as ValueListParameterSignature)?.ValueList ?? new List<ValueListItem>())
                    .Where(item => item != null)
                    .Select(item => new AppValueListItemDto(Convert.ToString(item.Value, System.Globalization.CultureInfo.InvariantCulture), item.DisplayValue))
                    .ToList(),
                signature.MaxAssignments,
                false,
                false,
                columnMapping,
                null,
                optionalValue,
                null,
                false);
        }

        /// <summary>The data type of a parameter: its data object type without "DataObject" (e.g. "TableReference").</summary>
        private static string ParameterTypeName(BaseParameterSignature signature)
        {
            Type type;
            try
            {
                type = signature.DataObjectType;
            }
            catch (Exception)
            {
                type = null;
            }
            string name = type?.Name ?? "Object";
            return name.EndsWith("DataObject", StringComparison.Ordinal) && name.Length > "DataObject".Length
                ? name.Substring(0, name.Length - "DataObject".Length)
                : name;
        }

        /// <summary>
        /// The text of the id in the language (its full id, e.g. "de-ch", then its first part,
        /// "de"), null without a language or a text.
        /// </summary>
        private static string Lookup(SerializableDictionary<string, SerializableDictionary<string, string>> texts, string language, string id)
        {
            if (texts == null || string.IsNullOrWhiteSpace(language) || id == null)
            {
                return null;
            }
            string lang = language.Trim();
            foreach (string candidate in new[] { lang, lang.Split('-', '_')[0] })
            {
                foreach (var entry in texts)
                {
                    if (string.Equals(entry.Key?.Trim(), candidate, StringComparison.OrdinalIgnoreCase)
                        && entry.Value != null && entry.Value.TryGetValue(id, out string text) && !string.IsNullOrEmpty(text))
                    {
                        return text;
                    }
                }
            }
            return null;
        }
        #endregion

        #region Code, bundle, role
        /// <summary>Lines of the scripts holding the pattern: per script name, the line text by line number (from 1).</summary>
        public SortedDictionary<string, SortedDictionary<int, string>> PerformCodeSearch(Project project, AppNodeHandler nodeHandler, BaseCancelableTask task, string pattern, bool isCaseSensitive)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                return new SortedDictionary<string, SortedDictionary<int, string>>();
            }
            StringComparison comparison = isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return SearchScripts(task, line => line.Contains(pattern, comparison));
        }

        /// <summary>Lines of the scripts the expression matches: per script name, the line text by line number (from 1).</summary>
        public SortedDictionary<string, SortedDictionary<int, string>> PerformCodeSearch(Project project, AppNodeHandler nodeHandler, BaseCancelableTask task, Regex rxSearch)
        {
            if (rxSearch == null)
            {
                return new SortedDictionary<string, SortedDictionary<int, string>>();
            }
            return SearchScripts(task, rxSearch.IsMatch);
        }

        private SortedDictionary<string, SortedDictionary<int, string>> SearchScripts(BaseCancelableTask task, Func<string, bool> matches)
        {
            var found = new SortedDictionary<string, SortedDictionary<int, string>>();
            foreach (BaseScript script in Scripts ?? new List<BaseScript>())
            {
                if (task != null && task.IsCancellationRequested)
                {
                    break;
                }
                if (script == null || string.IsNullOrEmpty(script.SourceCode))
                {
                    continue;
                }
                string[] lines = script.SourceCode.Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i].TrimEnd('\r');
                    if (matches(line))
                    {
                        string key = script.Name ?? string.Empty;
                        if (!found.TryGetValue(key, out var scriptLines))
                        {
                            found.Add(key, scriptLines = new SortedDictionary<int, string>());
                        }
                        scriptLines[i + 1] = line;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// One file per script with source: named after the script (invalid file name characters
        /// as '_', a number added where names repeat), ".cs" or ".vb" after its language.
        /// </summary>
        public List<AppScriptSourceFile> GetScriptSourceFiles()
        {
            var files = new List<AppScriptSourceFile>();
            var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            char[] invalid = Path.GetInvalidFileNameChars();
            foreach (BaseScript script in Scripts ?? new List<BaseScript>())
            {
                if (script == null || string.IsNullOrWhiteSpace(script.SourceCode))
                {
                    continue;
                }
                string scriptName = string.IsNullOrWhiteSpace(script.Name) ? "Script" : script.Name.Trim();
                string baseName = new string(scriptName.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
                string extension = script.Language == SourceCodeLanguage.VB ? ".vb" : ".cs";
                string fileName = baseName + extension;
                for (int n = 2; !usedNames.Add(fileName); n++)
                {
                    fileName = baseName + "_" + n + extension;
                }
                files.Add(new AppScriptSourceFile(scriptName, fileName, script.SourceCode, script.Language));
            }
            return files;
        }

        /// <summary>The parameter signature of the app as JSON (its own texts), the bundle's parameters file.</summary>
        public string GetBundleDescription()
        {
            return JsonSerializer.Serialize(GetDocumentation(null).Parameters, BundleJsonOptions);
        }

        /// <summary>The app's role in a processing chain, after its kind.</summary>
        public string GetAppRole()
        {
            return this switch
            {
                ImportApp => "Import",
                CalculationApp => "Calculation",
                ExportApp => "Export",
                SwitchApp => "Switch",
                FunctionCallerApp => "FunctionCaller",
                _ => Category.ToString(),
            };
        }
        #endregion

        #region Signature
        /// <summary>
        /// 0 when the signature is valid: made over ReflectionHelper.ObjectToSignatureData by a
        /// key the vendor key register holds for the app's vendor, or listed and verified in the
        /// legacy lists of the application. Else the error code.
        /// </summary>
        public int CheckSignature(Application application)
        {
            if (string.IsNullOrWhiteSpace(Signature))
            {
                return SignatureMissing;
            }
            if (VendorInfo == null)
            {
                return SignatureVendorMissing;
            }
            string signatureData = OAAppFrame.Common.ReflectionHelper.ObjectToSignatureData(this);
            if (VendorKeyRegistry.VerifyWithRegisteredKey(VendorInfo.VendorGuid, signatureData, Signature))
            {
                return 0;
            }
            LegacySignatureHandler legacy = application?.LegacySignatures;
            if (legacy == null)
            {
                return SignatureNotVerified;
            }
            switch (legacy.Check(VendorInfo.VendorGuid, signatureData, Signature))
            {
                case LegacySignatureHandler.Result.Accepted:
                    return 0;
                case LegacySignatureHandler.Result.Mismatch:
                    return SignatureLegacyMismatch;
                default:
                    // Without a usable list the list's own reason tells more.
                    return legacy.UnavailableReason != 0 ? legacy.UnavailableReason : SignatureNotVerified;
            }
        }
        #endregion
    }
}
