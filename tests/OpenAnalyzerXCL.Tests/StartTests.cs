/*
 * Runs the built program as a separate dotnet process from a copy of the test output folder, which
 * has no vendor files. Every mode, and -h, is expected to end with exit code 1 and the localized
 * message naming the missing file. The output must hold no unhandled exception, and the start must
 * already have created its data folders beside the program.
 */
using System.Diagnostics;
using OAAppFrame.Handlers;

namespace OpenAnalyzerXCL.Tests;

/// <summary>The program copied to a folder of its own, as shipped (no vendor files).</summary>
public sealed class ShippedProgram : IDisposable
{
    public TempDir Dir { get; } = new TempDir();

    public ShippedProgram()
    {
        foreach (string file in Directory.GetFiles(AppContext.BaseDirectory))
        {
            File.Copy(file, Path.Combine(Dir.Path, Path.GetFileName(file)));
        }
    }

    public (int ExitCode, string Output) Run(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Dir.Path };
        start.ArgumentList.Add(Path.Combine(Dir.Path, "OpenAnalyzerXCL.dll"));
        foreach (string arg in args)
        {
            start.ArgumentList.Add(arg);
        }
        using var process = Process.Start(start)!;
        // Standard error is drained asynchronously while standard output is read, so a full pipe
        // cannot block the child process.
        var error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd() + error.Result;
        process.WaitForExit();
        // Line endings are unified so comparisons hold on every platform.
        return (process.ExitCode, output.Replace("\r\n", "\n"));
    }

    public void Dispose() => Dir.Dispose();
}

public class StartTests : IClassFixture<ShippedProgram>
{
    private readonly ShippedProgram _program;

    public StartTests(ShippedProgram program) => _program = program;

    [Theory]
    [InlineData("-h")]
    [InlineData("execute", "-p", "x.oapx", "-par0", "1", "-service")]
    [InlineData("parameters", "-p", "x.oapx")]
    [InlineData("results", "-p", "x.oapx", "-service")]
    [InlineData("export-catalog", "-p", "x.oapx")]
    public void Start_WithoutVendorFiles_StopsAtTheKeyRegisterWithExitCode1(params string[] args)
    {
        (int exitCode, string output) = _program.Run(args);

        // Code 7211 with the path of the file expected beside the copied program.
        string expected = string.Format(new LanguageHandler().AllText.Messages.Errors.T2_ProgramFileNotUsable, 7211, Path.Combine(_program.Dir.Path, "dorvitecNativeCore.dll"));
        Assert.Equal(1, exitCode);
        Assert.Contains(expected.Replace("\r\n", "\n"), output);
        Assert.DoesNotContain("Unhandled exception", output);
        // the start read its settings and made its folders beside the program
        Assert.True(Directory.Exists(Path.Combine(_program.Dir.Path, "OAXData", "License", "Application")));
    }
}
