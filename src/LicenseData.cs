using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FilePreviewFixer;

/// <summary>
/// Reads and verifies the activation for this build.
///
/// Every build carries its edition as a constant, and only accepts an
/// activation written for that edition.
///
/// The file is protected with an HMAC keyed off this build's edition. It is
/// not meant to stop a determined attacker who can read the binary.
/// </summary>
public static class LicenseData
{
    // Edition of this build.
    private const string Edition = "Home";
    private const bool AllowLicenseBesideExe = true;
    private const string IntegritySalt = "FPF9-LIC-v1";

    private static string DataDir =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FilePreviewFixer");
    private static string LicenseFile => Path.Combine(DataDir, "license.dat");

    private static string BesideExeLicense
    {
        get
        {
            try
            {
                var exe = Environment.ProcessPath;
                var dir = string.IsNullOrEmpty(exe) ? null : Path.GetDirectoryName(exe);
                return string.IsNullOrEmpty(dir) ? "" : Path.Combine(dir, "license.dat");
            }
            catch { return ""; }
        }
    }

    /// <summary>The licence this process will actually acknowledge on its next Load: the one beside the exe if one exists, otherwise the %LOCALAPPDATA% one.</summary>
    private static string ResolveLicenseFile()
    {
        var beside = BesideExeLicense;
        try { if (beside.Length > 0 && File.Exists(beside)) return beside; } catch { }
        return LicenseFile;
    }

    private static bool _loaded;
    private static bool _valid;
    private static string _name = "", _email = "", _computer = "", _activated = "", _edition = "";

    public static string Name      { get { Load(); return _name; } }
    public static string Email     { get { Load(); return _email; } }
    public static string Computer  { get { Load(); return _computer; } }
    public static string Activated { get { Load(); return _activated; } }
    public static string LicenseFilePath => LicenseFile;
    /// <summary>Path of the licence this process acknowledges.</summary>
    public static string ActiveLicensePath => ResolveLicenseFile();

    /// <summary>Where Activate() last wrote the copy beside the executable, or empty when none was written.</summary>
    public static string DeployedLicensePath { get; private set; } = "";

    /// <summary>True when a valid activation for THIS build's edition is present.</summary>
    public static bool IsActivated
    {
        get
        {
            Load();
            return _valid && _name.Length > 0 && _edition == Edition;
        }
    }

    /// <summary>Records an activation. Overwrites any previous one.</summary>
    public static void Activate(string name, string email)
    {
        Directory.CreateDirectory(DataDir);

        var body = new StringBuilder();
        body.Append($"edition={Edition}\n");
        body.Append($"name={Sanitise(name)}\n");
        body.Append($"email={Sanitise(email)}\n");
        body.Append($"computer={Sanitise(Environment.MachineName)}\n");
        body.Append($"activated={DateTime.Now:yyyy-MM-dd HH:mm:ss}\n");

        var text = new StringBuilder();
        text.Append("# File Preview Fixer licence. Do not edit.\n");
        text.Append(body);
        text.Append($"hmac={ComputeHmac(body.ToString())}\n");

        var content = text.ToString();
        File.WriteAllText(LicenseFile, content, new UTF8Encoding(false));

        DeployedLicensePath = "";
        try
        {
            var beside = BesideExeLicense;
            if (beside.Length > 0)
            {
                File.WriteAllText(beside, content, new UTF8Encoding(false));
                DeployedLicensePath = beside;
            }
        }
        catch
        {
            // Install folder may be read-only (e.g. Program Files).
        }

        _loaded = false;
    }

    /// <summary>Removes the activation. This build becomes an evaluation copy again.</summary>
    public static void Deactivate()
    {
        try { if (File.Exists(LicenseFile)) File.Delete(LicenseFile); }
        catch { }
        try { var beside = BesideExeLicense; if (beside.Length > 0 && File.Exists(beside)) File.Delete(beside); }
        catch { }

        _loaded = false;
    }

    private static void Load()
    {
        if (_loaded) return;
        _loaded = true;
        _name = _email = _computer = _activated = _edition = "";
        _valid = false;

        try
        {
            var f = ResolveLicenseFile();
            if (!File.Exists(f)) return;

            string claimedMac = "";
            var body = new StringBuilder();

            foreach (var raw in File.ReadAllLines(f))
            {
                var line = raw.TrimEnd('\r');
                if (line.Length == 0 || line.StartsWith("#")) continue;

                var eq = line.IndexOf('=');
                if (eq <= 0) continue;

                var key   = line[..eq];
                var value = line[(eq + 1)..];

                if (key == "hmac")
                {
                    claimedMac = value;
                    continue;
                }

                body.Append($"{key}={value}\n");

                switch (key)
                {
                    case "edition":   _edition   = value; break;
                    case "name":      _name      = value; break;
                    case "email":     _email     = value; break;
                    case "computer":  _computer  = value; break;
                    case "activated": _activated = value; break;
                }
            }

            _valid = claimedMac.Length > 0 && CryptographicOperations.FixedTimeEquals(
                        Encoding.UTF8.GetBytes(claimedMac),
                        Encoding.UTF8.GetBytes(ComputeHmac(body.ToString())));

            if (!_valid)
                _name = _email = _computer = _activated = "";
        }
        catch
        {
            _valid = false;
            _name = _email = _computer = _activated = _edition = "";
        }
    }

    private static string ComputeHmac(string body)
    {
        using var sha = new HMACSHA256(Encoding.UTF8.GetBytes(IntegritySalt + "|" + Edition));
        return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(body)));
    }

    private static string Sanitise(string s) =>
        (s ?? "").Replace("\r", " ").Replace("\n", " ").Replace("=", "-").Trim();
}
