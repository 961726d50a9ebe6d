using System;
using System.Windows.Forms;

namespace FilePreviewFixer;

/// <summary>Shows the disclaimer with the licence header and exits 0 when the user agrees.</summary>
public static class Example
{
    [STAThread]
    public static int Main()
    {
        var header = LicenseData.IsActivated
            ? $"Licensed to {LicenseData.Name} <{LicenseData.Email}>"
            : "Evaluation copy: not activated";

        Application.EnableVisualStyles();
        using var form = new DisclaimerForm(header);
        var result = form.ShowDialog();
        Console.WriteLine(result);
        return result == DialogResult.OK ? 0 : 1;
    }
}
