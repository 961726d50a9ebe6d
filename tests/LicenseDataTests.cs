/*
 * Tests activation against a throwaway data folder. The constructor points XDG_DATA_HOME at a
 * random temp path, and Dispose deactivates, restores the old value and deletes the folder; xUnit
 * builds a new instance for each test, so each one starts from an empty folder. The facts expect
 * Activate to sanitise the name, write the file and possibly copy it beside the executable,
 * Deactivate to clear both copies, and an edited or unsigned file to read as not activated.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace FilePreviewFixer.Tests;

/// <summary>
/// Runs LicenseData against a temporary data folder: under Mono LocalApplicationData follows
/// XDG_DATA_HOME. Every test that activates deactivates again, so no copy is left beside the exe.
/// </summary>
public class LicenseDataTests : IDisposable
{
    private readonly string _dataHome = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    /// <summary>
    /// Saved so that Dispose can put it back; a null saved value makes Dispose remove the variable
    /// again.
    /// </summary>
    private readonly string? _oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

    public LicenseDataTests() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);

    public void Dispose()
    {
        // Runs before the variable is restored, so the licence it clears is the one in this test's
        // temp folder.
        LicenseData.Deactivate();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldDataHome);
        if (Directory.Exists(_dataHome)) Directory.Delete(_dataHome, true);
    }

    private static void AssertNotActivated()
    {
        Assert.False(LicenseData.IsActivated);
        Assert.Equal("", LicenseData.Name);
        Assert.Equal("", LicenseData.Email);
        Assert.Equal("", LicenseData.Computer);
        Assert.Equal("", LicenseData.Activated);
    }

    [Fact]
    public void ActivateWritesASignedSanitisedLicenceThatReadsBack()
    {
        AssertNotActivated();

        // Outer spaces are trimmed, the '=' becomes '-' and the newline becomes a space, which
        // gives the name asserted below.
        LicenseData.Activate(" Ann = Lee\nJr ", "ann@example.org");

        Assert.True(LicenseData.IsActivated);
        Assert.Equal("Ann - Lee Jr", LicenseData.Name);
        Assert.Equal("ann@example.org", LicenseData.Email);
        Assert.Equal(Environment.MachineName, LicenseData.Computer);
        Assert.InRange(DateTime.Parse(LicenseData.Activated), DateTime.Now.AddMinutes(-1), DateTime.Now);
        Assert.StartsWith(_dataHome, LicenseData.LicenseFilePath);
        Assert.True(File.Exists(LicenseData.LicenseFilePath));
        var deployed = LicenseData.DeployedLicensePath;
        // When a copy beside the executable exists it is the active one and must hold the same
        // text as the data-folder copy; otherwise the data-folder file is the active one.
        Assert.Equal(deployed.Length > 0 ? deployed : LicenseData.LicenseFilePath, LicenseData.ActiveLicensePath);
        if (deployed.Length > 0)
            Assert.Equal(File.ReadAllText(LicenseData.LicenseFilePath), File.ReadAllText(deployed));
    }

    [Fact]
    public void DeactivateRemovesBothCopies()
    {
        LicenseData.Activate("Ann", "ann@example.org");
        var deployed = LicenseData.DeployedLicensePath;

        LicenseData.Deactivate();

        AssertNotActivated();
        Assert.False(File.Exists(LicenseData.LicenseFilePath));
        Assert.False(deployed.Length > 0 && File.Exists(deployed));
    }

    [Theory]
    [InlineData("name=", "name=Mallory")]
    [InlineData("hmac=", null)]
    public void AnEditedOrUnsignedLicenceReadsAsNotActivated(string linePrefix, string? replacement)
    {
        LicenseData.Activate("Ann", "ann@example.org");
        var path  = LicenseData.ActiveLicensePath;
        // A null replacement drops the matching line and a non-null one rewrites it, so the rows
        // cover a changed name and a missing hmac line.
        var lines = File.ReadAllLines(path)
            .Select(l => l.StartsWith(linePrefix) ? replacement : l)
            .Where(l => l != null);
        File.WriteAllLines(path, lines!);
        // LicenseData caches what it read; make it read the edited file again.
        typeof(LicenseData).GetField("_loaded", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, false);

        // Either edit must leave every field empty, as if no licence had been written.
        AssertNotActivated();
    }
}
