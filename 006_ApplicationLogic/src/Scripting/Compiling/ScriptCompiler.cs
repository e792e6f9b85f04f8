using ApplicationLogic.Exceptions;
using ApplicationLogic.Scripting.ScriptTemplates;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.VisualBasic;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

namespace ApplicationLogic.Scripting.Compiling
{
    /// <summary>
    /// Compiles the scripts of an app with Roslyn and loads the result into a collectible
    /// AppLoadContext.
    /// Use: <c>Assembly a = ScriptCompiler.Compile(app.Name, app.Scripts);</c> once, then
    /// <c>ScriptCompiler.Invoke(a, "Script", "Run", dataProvider)</c> per call, and
    /// <c>ScriptCompiler.Unload(a)</c> when the assembly is no longer needed.
    /// </summary>
    public static class ScriptCompiler
    {
        private static readonly ConcurrentDictionary<string, MetadataReference> _References = new ConcurrentDictionary<string, MetadataReference>(StringComparer.Ordinal);

        /// <summary>
        /// Compiles all scripts into one assembly, in the language of the first script, with
        /// references to the runtime (trusted platform assemblies), ApplicationLogic, Database,
        /// the assemblies ApplicationLogic references and the loaded assemblies holding the
        /// namespaces the scripts import. The assembly is loaded into a new AppLoadContext.
        /// Compile errors throw an OAException naming each error's script and line.
        /// </summary>
        public static Assembly Compile(string name, IEnumerable<BaseScript> scripts)
        {
            List<BaseScript> scriptList = (scripts ?? Enumerable.Empty<BaseScript>()).Where(s => s != null).ToList();
            if (scriptList.Count == 0)
            {
                throw new OAException($"App '{name}' has no script to compile.");
            }
            string assemblyName = "Script_" + Guid.NewGuid().ToString("N");
            List<MetadataReference> references = GetReferences(scriptList);

            Compilation compilation;
            if (scriptList[0].Language == SourceCodeLanguage.VB)
            {
                var parseOptions = new VisualBasicParseOptions(Microsoft.CodeAnalysis.VisualBasic.LanguageVersion.Latest);
                compilation = VisualBasicCompilation.Create(assemblyName,
                    scriptList.Select(s => VisualBasicSyntaxTree.ParseText(s.SourceCode ?? string.Empty, parseOptions, s.Name ?? string.Empty)),
                    references,
                    new VisualBasicCompilationOptions(OutputKind.DynamicallyLinkedLibrary, optionInfer: true, optimizationLevel: OptimizationLevel.Release));
            }
            else
            {
                var parseOptions = new CSharpParseOptions(Microsoft.CodeAnalysis.CSharp.LanguageVersion.Latest);
                compilation = CSharpCompilation.Create(assemblyName,
                    scriptList.Select(s => CSharpSyntaxTree.ParseText(s.SourceCode ?? string.Empty, parseOptions, s.Name ?? string.Empty)),
                    references,
                    new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, optimizationLevel: OptimizationLevel.Release));
            }

            using (MemoryStream ms = new MemoryStream())
            {
                var result = compilation.Emit(ms);
                if (!result.Success)
                {
                    IEnumerable<string> errors = result.Diagnostics
                        .Where(d => d.Severity == DiagnosticSeverity.Error)
                        .Select(d =>
                        {
                            FileLinePositionSpan span = d.Location.GetLineSpan();
                            return $"Script '{span.Path}', line {span.StartLinePosition.Line + 1}: {d.Id} {d.GetMessage()}";
                        });
                    throw new OAException($"The scripts of app '{name}' do not compile:{Environment.NewLine}{string.Join(Environment.NewLine, errors)}");
                }
                ms.Position = 0;
                return new AppLoadContext(name ?? assemblyName).LoadFromStream(ms);
            }
        }

        /// <summary>
        /// Calls typeName.methodName (static, or on a new instance) of a compiled script assembly
        /// and returns its result. An exception thrown by the script is rethrown as it is.
        /// </summary>
        public static object Invoke(Assembly assembly, string typeName, string methodName, params object[] args)
        {
            Type type = assembly.GetType(typeName) ?? assembly.GetTypes().FirstOrDefault(t => t.Name == typeName);
            if (type == null)
            {
                throw new OAException($"The script has no type '{typeName}'.");
            }
            MethodInfo method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (method == null)
            {
                throw new OAException($"The type '{typeName}' of the script has no method '{methodName}'.");
            }
            object instance = method.IsStatic ? null : Activator.CreateInstance(type);
            try
            {
                return method.Invoke(instance, args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Unloads the AppLoadContext of a compiled script assembly.
        /// </summary>
        public static void Unload(Assembly assembly)
        {
            if (assembly != null && AssemblyLoadContext.GetLoadContext(assembly) is AppLoadContext context)
            {
                context.Unload();
            }
        }

        private static List<MetadataReference> GetReferences(List<BaseScript> scripts)
        {
            HashSet<string> paths = new HashSet<string>(StringComparer.Ordinal);
            string tpa = AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string;
            if (!string.IsNullOrEmpty(tpa))
            {
                paths.UnionWith(tpa.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries));
            }

            Assembly applicationLogic = typeof(BaseScript).Assembly;
            List<Assembly> assemblies = new List<Assembly> { applicationLogic, typeof(global::Database.DatabaseHandler).Assembly };
            foreach (AssemblyName referenced in applicationLogic.GetReferencedAssemblies())
            {
                try
                {
                    assemblies.Add(Assembly.Load(referenced));
                }
                catch (Exception)
                {
                    // An assembly that cannot be loaded is not needed to run ApplicationLogic here.
                }
            }

            HashSet<string> imports = new HashSet<string>(scripts.SelectMany(s => s.ImportReferences ?? new List<ImportReference>()).Select(r => r?.Namespace).Where(n => !string.IsNullOrWhiteSpace(n)), StringComparer.Ordinal);
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (loaded.IsDynamic || string.IsNullOrEmpty(loaded.Location) || paths.Contains(loaded.Location))
                {
                    continue;
                }
                try
                {
                    if (loaded.GetExportedTypes().Any(t => t.Namespace != null && imports.Contains(t.Namespace)))
                    {
                        assemblies.Add(loaded);
                    }
                }
                catch (Exception)
                {
                    // Types that cannot be read are not importable.
                }
            }
            paths.UnionWith(assemblies.Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location)).Select(a => a.Location));

            return paths.Where(File.Exists).Select(p => _References.GetOrAdd(p, path => MetadataReference.CreateFromFile(path))).ToList();
        }
    }
}
