/*
 * Runs the stub host under mono as a child process with the copied Subassembly.dll, then checks
 * the exit code, the combined output and whether a proxy DLL appears beside the subassembly. Each
 * test gets new temporary folders from the constructor, and Dispose deletes them. The tests change
 * the contents and last-write times of the proxy and the template to check when the proxy is
 * rebuilt, kept or fails to load.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class SubassemblyTests : IDisposable
{
    readonly string root, host, subassemblyFolder, template, proxy;

    // Lays out a new host folder (Civil3D.exe and its template) and subassembly folder for each test.
    public SubassemblyTests()
    {
        root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        host = Directory.CreateDirectory(Path.Combine(root, "host")).FullName;
        subassemblyFolder = Directory.CreateDirectory(Path.Combine(root, "subassembly")).FullName;
        string built = AppDomain.CurrentDomain.BaseDirectory;
        File.Copy(Path.Combine(built, "Civil3D.exe"), Path.Combine(host, "Civil3D.exe"));
        // The assignment inside the call stores the template path for the tests that overwrite,
        // age or delete it.
        File.Copy(Path.Combine(built, "ProxyDllTemplate.tpl"), template = Path.Combine(host, "ProxyDllTemplate.tpl"));
        File.Copy(Path.Combine(built, "Subassembly.dll"), Path.Combine(subassemblyFolder, "Subassembly.dll"));
        // Only the path is set here; no file exists until a run creates it or a test writes one.
        proxy = Path.Combine(subassemblyFolder, "b4a2624243734f30a69bda71a355b93a_Proxy.dll");
    }

    public void Dispose() => Directory.Delete(root, true);

    (int exitCode, string output) Run(string method)
    {
        var start = new ProcessStartInfo("mono", $"\"{Path.Combine(host, "Civil3D.exe")}\" \"{Path.Combine(subassemblyFolder, "Subassembly.dll")}\" Subassembly.Bahntrasse_mehrgleisig_links_V2023 {method}")
        {
            UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
        };
        using (var process = Process.Start(start))
        {
            // Stderr is appended after stdout, so error text such as the compile-failure message
            // can be found with Contains.
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }
    }

    /// <summary>
    /// For Draw, the expected output is one line that starts with "Draw " and ends with the
    /// platform newline.
    /// </summary>
    static string Line(string method) => method + " Bahntrasse_mehrgleisig_links_V2023 b4a2624243734f30a69bda71a355b93a 13.4.214.0" + Environment.NewLine;

    [Theory]
    [InlineData("Draw")]
    [InlineData("GetLogicalNames")]
    [InlineData("GetInputParameters")]
    [InlineData("GetOutputParameters")]
    public void EachMethodCallsTheProxyCompiledFromTheTemplate(string method)
    {
        Assert.Equal((0, Line(method)), Run(method));
        Assert.True(File.Exists(proxy));
    }

    [Fact]
    public void AProxyOlderThanTheTemplateIsCompiledAgain()
    {
        File.WriteAllText(proxy, "not an assembly");
        // The proxy is garbage and an hour older than the template, so a clean run shows it was
        // rebuilt.
        File.SetLastWriteTime(proxy, File.GetLastWriteTime(template).AddHours(-1));
        Assert.Equal((0, Line("Draw")), Run("Draw"));
    }

    [Fact]
    public void AProxyNewerThanTheTemplateIsKept()
    {
        Run("Draw");
        File.WriteAllText(template, "not C#");
        // The template is now invalid but older than the proxy, so success shows the existing
        // proxy was reused.
        File.SetLastWriteTime(template, File.GetLastWriteTime(proxy).AddHours(-1));
        Assert.Equal((0, Line("Draw")), Run("Draw"));
    }

    [Fact]
    public void WithoutTheTemplateNothingIsLoaded()
    {
        Run("Draw");
        // A proxy from the first run still exists, yet the run is expected to fail once the
        // template is gone.
        File.Delete(template);
        Assert.NotEqual(0, Run("Draw").exitCode);
    }

    [Fact]
    public void ATemplateThatDoesNotCompileFailsTheLoad()
    {
        File.WriteAllText(template, "not C#");
        var (exitCode, output) = Run("Draw");
        Assert.NotEqual(0, exitCode);
        Assert.Contains("Failed to compile assembly from source!", output);
    }
}
