/*
 * Tests the disclaimer dialog end to end. Open builds the form, optionally resizes its text box,
 * shows it and pumps messages so the form's timer can run, then returns the box and the two
 * buttons, found by their captions. Send pushes raw window messages straight into the box's
 * protected WndProc through reflection, so scrolling is exercised without real input. The facts
 * expect Agree to stay disabled until paging reaches the end and to stay enabled after paging
 * back, and each button to set OK or Cancel and hide the form.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FilePreviewFixer.Tests;

/// <summary>
/// Drives the real dialog under Xvfb. Paging goes through the text box's own WndProc, as a key
/// press would, and the user32 stand-in reads the scroll position back.
/// </summary>
public class DisclaimerFormTests
{
    private const int WM_KEYDOWN = 0x0100, VK_NEXT = 0x22, VK_PRIOR = 0x21;

    /// <summary>
    /// WndProc is protected, hence the NonPublic and Instance lookup; if it were renamed the lookup
    /// would give null and every Send would throw.
    /// </summary>
    private static readonly MethodInfo WndProc =
        typeof(ScrollNotifyRichTextBox).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)!;

    private static void Send(Control target, int msg, int wParam) =>
        WndProc.Invoke(target, [Message.Create(target.Handle, msg, (IntPtr)wParam, IntPtr.Zero)]);

    /// <summary>Pumps messages long enough for the dialog's 150 ms timer to tick.</summary>
    private static void Pump()
    {
        var clock = Stopwatch.StartNew();
        // 400 ms gives the 150 ms timer at least two chances to tick, and DoEvents runs those
        // ticks on this thread.
        while (clock.ElapsedMilliseconds < 400) { Application.DoEvents(); Thread.Sleep(10); }
    }

    private static (DisclaimerForm form, ScrollNotifyRichTextBox tb, Button agree, Button exit) Open(int? textHeight = null)
    {
        var form    = new DisclaimerForm("Evaluation copy");
        var tb      = form.Controls.OfType<ScrollNotifyRichTextBox>().Single();
        var buttons = form.Controls.OfType<Button>().ToList();
        // The resize happens before Show, so the first timer check already sees the final height;
        // 3000 pixels is the height the fitting-text fact relies on.
        if (textHeight is int h) tb.Height = h;
        form.Show();
        Pump();
        return (form, tb, buttons.Single(b => b.Text.StartsWith("I Agree")), buttons.Single(b => b.Text == "Exit"));
    }

    [Fact]
    public void AgreeUnlocksOnceTheNoticeIsPagedToItsEndAndReturnsOk()
    {
        var (form, tb, agree, _) = Open();
        Assert.Contains(form.Controls.OfType<Label>(), l => l.Text == "Evaluation copy");
        Assert.False(agree.Enabled);

        Send(tb, WM_KEYDOWN, VK_NEXT);
        Assert.False(agree.Enabled);

        // One PageDown is not enough, but ten more are expected to reach the end of the notice.
        for (int i = 0; i < 10; i++) Send(tb, WM_KEYDOWN, VK_NEXT);
        Assert.True(agree.Enabled);

        Send(tb, WM_KEYDOWN, VK_PRIOR);
        Send(tb, WM_KEYDOWN, VK_PRIOR);
        Assert.True(agree.Enabled);

        agree.PerformClick();
        Assert.Equal(DialogResult.OK, form.DialogResult);
        Assert.False(form.Visible);
    }

    [Fact]
    public void ExitReturnsCancel()
    {
        var (form, _, _, exit) = Open();
        exit.PerformClick();
        Assert.Equal(DialogResult.Cancel, form.DialogResult);
        Assert.False(form.Visible);
    }

    [Fact]
    public void TextThatFitsUnlocksAtTheFirstCheck()
    {
        var (form, _, agree, _) = Open(textHeight: 3000);
        Assert.True(agree.Enabled);
        form.Close();
    }

    /// <summary>
    /// Each row gives a message, its wParam and how many Scrolled events it should raise; the wheel
    /// row puts a delta of -120 in the high word of wParam.
    /// </summary>
    [Theory]
    [InlineData(WM_KEYDOWN, VK_NEXT, 1)]
    [InlineData(0x020A, -120 << 16, 1)] // WM_MOUSEWHEEL, one notch down
    [InlineData(0x0115, 1, 1)]          // WM_VSCROLL, SB_LINEDOWN
    [InlineData(0x0101, VK_NEXT, 0)]    // WM_KEYUP moves nothing
    public void ScrolledFollowsScrollWheelAndKeyMessagesOnly(int msg, int wParam, int expected)
    {
        using var tb = new ScrollNotifyRichTextBox();
        int raised = 0;
        tb.Scrolled += (_, _) => raised++;
        Send(tb, msg, wParam);
        Assert.Equal(expected, raised);
    }
}
