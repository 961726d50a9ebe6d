/*
 * Shows a disclaimer as rich text and keeps the agree button disabled until the reader has
 * scrolled to the end. The constructor calls Build, which lays out every control once and sizes
 * the text box from the primary screen's working area. Scroll, wheel, key and mouse-up events from
 * the text box all call Check, as does one delayed tick after the form first appears. Check reads
 * the vertical scroll bar through GetScrollInfo and unlocks the button at most once. Agree closes
 * with OK and Exit closes with Cancel, so the caller reads DialogResult to learn the choice.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FilePreviewFixer;

/// <summary>
/// DialogResult becomes OK only through the agree button, and that button stays disabled until
/// Check unlocks it.
/// </summary>
public class DisclaimerForm : Form
{
    /// <summary>
    /// Build assigns these controls, and the constructor always calls Build, so null! only covers
    /// the moment before that call.
    /// </summary>
    private ScrollNotifyRichTextBox _tb = null!;
    private Button _btnAgree    = null!;
    private Button _btnExit     = null!;
    private Label  _hint        = null!;
    /// <summary>
    /// Check sets this once and nothing clears it, so later scroll events return at once and the
    /// unlocked styling is applied only one time.
    /// </summary>
    private bool   _unlocked;
    private readonly string _licenseHeader;

    public DisclaimerForm(string licenseHeader)
    {
        // This must be assigned before Build runs, because Build copies it into the header label.
        _licenseHeader = licenseHeader;
        Build();
    }

    private void Build()
    {
        Text            = "File Preview Fixer - Important Information";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition   = FormStartPosition.CenterScreen;
        // With no primary screen, a 1024 by 700 area is assumed, so the layout still gets a height
        // to work from.
        var area        = Screen.PrimaryScreen?.WorkingArea ?? new Rectangle(0, 0, 1024, 700);
        // Subtracts the text box's top offset of 100, the button height of 44 and the bottom
        // margin of 14, plus two further 40-pixel allowances; a 1040-pixel work area leaves 802.
        int available   = area.Height - 40 - 100 - 44 - 14 - 40;
        // Clamps the text height to the range 200 to 412, so the 802 above becomes 412, and a
        // 400-pixel area (162 available) is raised to 200.
        int textHeight  = Math.Max(200, Math.Min(412, available));
        // The buttons sit 16 pixels below the text box; with a text height of 412 this gives 528.
        int buttonTop   = 100 + textHeight + 16;
        MaximizeBox     = false;
        MinimizeBox     = false;
        BackColor       = Color.FromArgb(18, 24, 38);
        ForeColor       = Color.FromArgb(220, 225, 235);

        // Title
        Controls.Add(new Label
        {
            Text      = "File Preview Fixer",
            Font      = new Font("Segoe UI", 18, FontStyle.Bold),
            ForeColor = Color.FromArgb(77, 166, 255),
            Location  = new Point(20, 15),
            Size      = new Size(620, 36),
            TextAlign = ContentAlignment.MiddleLeft,
        });

        // Shows the header text passed to the constructor, just under the title.
        Controls.Add(new Label
        {
            Text      = _licenseHeader,
            Font      = new Font("Segoe UI", 9),
            ForeColor = Color.FromArgb(120, 160, 210),
            Location  = new Point(22, 52),
            Size      = new Size(620, 18),
        });

        // Hint
        _hint = new Label
        {
            Text      = "Please scroll to the bottom to enable the Continue button.",
            Font      = new Font("Segoe UI", 9, FontStyle.Italic),
            ForeColor = Color.FromArgb(255, 200, 60),
            Location  = new Point(20, 76),
            Size      = new Size(630, 18),
        };
        // Check later rewrites this label's text and colour when the button unlocks.
        Controls.Add(_hint);

        // Disclaimer text
        _tb = new ScrollNotifyRichTextBox
        {
            Location    = new Point(20, 100),
            Size        = new Size(630, textHeight),
            ReadOnly    = true,
            BackColor   = Color.FromArgb(24, 32, 48),
            ForeColor   = Color.FromArgb(210, 218, 230),
            Font        = new Font("Segoe UI", 10),
            BorderStyle = BorderStyle.FixedSingle,
            ScrollBars  = RichTextBoxScrollBars.Vertical,
        };

        // Load RTF via helper
        _tb.Rtf = DisclaimerRtf();

        // Scrolled fires after the base control has handled the message, so Check sees the updated
        // position; MouseUp gives another re-check after mouse use in the text.
        _tb.Scrolled  += (_, _) => Check();
        _tb.MouseUp   += (_, _) => Check();
        Controls.Add(_tb);

        // Agree
        _btnAgree = new Button
        {
            Text      = "I Agree - Continue",
            Location  = new Point(20, buttonTop),
            Size      = new Size(200, 44),
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(50, 50, 50),
            ForeColor = Color.FromArgb(120, 120, 120),
            Font      = new Font("Segoe UI", 10, FontStyle.Bold),
            Enabled   = false,
        };
        // A grey, disabled look; Check replaces these colours with green when it unlocks the
        // button.
        _btnAgree.FlatAppearance.BorderColor = Color.FromArgb(80, 80, 80);
        // Setting DialogResult before Close is what lets the caller tell agreement apart from
        // Exit.
        _btnAgree.Click += (_, _) => { DialogResult = DialogResult.OK; Close(); };
        Controls.Add(_btnAgree);

        // Exit
        _btnExit = new Button
        {
            Text      = "Exit",
            Location  = new Point(578, buttonTop),
            Size      = new Size(82, 44),
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(80, 30, 30),
            ForeColor = Color.White,
            Font      = new Font("Segoe UI", 10),
        };
        _btnExit.FlatAppearance.BorderColor = Color.FromArgb(160, 60, 60);
        _btnExit.Click += (_, _) => { DialogResult = DialogResult.Cancel; Close(); };
        Controls.Add(_btnExit);

        // The width leaves 12 pixels to the right of the Exit button, which ends at 660; the
        // height is buttonTop plus the 44-pixel button and a 14-pixel margin, so 528 gives 586.
        ClientSize = new Size(672, buttonTop + 44 + 14);
    }

    /// <summary>
    /// A single check after the form is shown lets text that needs no scrolling unlock the button
    /// without any scroll or click.
    /// </summary>
    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        var timer = new System.Windows.Forms.Timer { Interval = 150 };
        // The timer stops itself on its first tick, so Check runs only once from here.
        timer.Tick += (_, _) => { timer.Stop(); Check(); };
        timer.Start();
    }

    /// <summary>
    /// A no-op once unlocked; otherwise it unlocks when the view has reached within two units of
    /// the end.
    /// </summary>
    private void Check()
    {
        if (_unlocked) return;
        // GetScrollInfo needs cbSize set to the structure size, and SIF_ALL requests range, page
        // and position together.
        var info = new SCROLLINFO { cbSize = (uint)Marshal.SizeOf<SCROLLINFO>(), fMask = SIF_ALL };
        // If the query fails the button stays locked until a later scroll or click succeeds.
        if (!GetScrollInfo(_tb.Handle, SB_VERT, ref info)) return;
        // The highest reachable position is nMax minus the page size plus one; with nMin 0, nMax
        // 999 and nPage 300 it is 700.
        int maxScrollPos = info.nMax - (int)info.nPage + 1;
        // If the content fits, so that maxScrollPos is no more than nMin, it unlocks at once;
        // otherwise a position of 698 or more in the example above counts as the end.
        if (maxScrollPos <= info.nMin || info.nPos >= maxScrollPos - 2)
        {
            // The flag is set first, so events that arrive while the styling changes do not repeat
            // the work.
            _unlocked = true;
            _btnAgree.Enabled   = true;
            _btnAgree.BackColor = Color.FromArgb(30, 120, 60);
            _btnAgree.ForeColor = Color.White;
            _btnAgree.FlatAppearance.BorderColor = Color.FromArgb(60, 200, 100);
            _hint.Text      = "You may now click 'I Agree - Continue'.";
            _hint.ForeColor = Color.FromArgb(60, 200, 100);
        }
    }

    // ------------------------------------------------------------------
    // Disclaimer RTF
    // ------------------------------------------------------------------
    private static string DisclaimerRtf()
    {
        // Builds one RTF document by hand, so any text passed to the helpers below is inserted raw
        // and read as RTF markup.
        var sb = new System.Text.StringBuilder();
        sb.Append(@"{\rtf1\ansi\deff0" + "\n");
        // There is a single font, f0, and the body selects it together with a 10-point size.
        sb.Append(@"{\fonttbl{\f0\fswiss\fcharset0 Segoe UI;}}" + "\n");
        // The leading semicolon makes entry 0 the automatic colour, so cf1 is the body grey, cf2
        // blue, cf3 yellow, cf4 red and cf5 green.
        sb.Append(@"{\colortbl;\red210\green218\blue230;\red77\green166\blue255;\red255\green200\blue60;\red255\green100\blue100;\red120\green210\blue120;}" + "\n");

        // H writes a bold blue line inside a group and then emits \cf1 again so the body colour is
        // restored explicitly.
        void H(string t) => sb.Append(@"{\b\cf2 " + t + @"\par}" + "\n" + @"\cf1" + "\n");
        // P with an empty string produces a blank paragraph, used as spacing between blocks.
        void P(string t) => sb.Append(t + @"\par" + "\n");
        // Y has no trailing \cf1 because its colour change ends with its group.
        void Y(string t) => sb.Append(@"{\b\cf3 " + t + @"\par}" + "\n");
        // R matches H except that it uses the red entry, cf4.
        void R(string t) => sb.Append(@"{\b\cf4 " + t + @"\par}" + "\n" + @"\cf1" + "\n");

        // \fs counts half-points, so 20 means 10-point body text.
        sb.Append(@"\f0\fs20\cf1" + "\n");

        // ============================================================
        // Title and opening point
        // ============================================================
        sb.Append(@"{\b\fs24\cf2 File Preview Fixer v9.1\par}" + "\n");
        sb.Append(@"\par" + "\n");

        H("WHAT WINDOWS DID");
        P("Windows attaches a hidden tag called the Zone Identifier, also known as the Mark of the Web, to files that arrive from the internet, from email, or from a network location.");
        P("");
        P("In a security update released on October 14, 2025, Microsoft began using that tag to switch off the File Explorer preview pane. Instead of a preview, you now get this:");
        P("");
        // Doubled quotes in a verbatim string produce literal quote marks; this quotation is
        // yellow but not bold.
        sb.Append(@"{\cf3 ""The file you are attempting to preview could harm your computer. If you trust the file and the source you received it from, open it to view its contents.""\par}" + "\n");
        P("");
        P("That is Microsoft's own wording. Read the end of it again. You are being told to open the file.");
        P("");

        H("WHY THAT IS BACKWARDS");
        P("");
        Y("Opening a file to find out what it is puts you in MORE danger, not less.");
        P("");
        P("A preview does not run the file. Windows hands it to a separate, limited component that reads only enough of it to draw the picture. Macros and embedded code do not execute.");
        P("");
        P("Opening the file is the opposite. It goes to the full application, with all of your access to your computer, and whatever is inside it gets its chance.");
        P("");
        P("So the tag is not protecting you from the file. It removes your ability to look before you open, and then suggests you open it anyway.");
        P("");
        P("No way of handling an unknown file is completely safe. That is exactly why this application leaves SmartScreen, Protected View and your antivirus switched on and working normally.");
        P("");

        H("WHAT IT HAS BEEN COSTING YOU");
        P("Microsoft's suggestions all work one file at a time. Open it. Or right-click it, choose Properties, and click Unblock.");
        P("");
        P("Ten attachments from a client means ten trips through that dialog. A folder of fifty downloads means fifty.");
        P("");
        Y("One. At. A. Time.");
        P("");
        P("The preview pane existed because glancing at a folder is faster than opening files. Losing it did not make anyone safer. It made everyone slower, and pushed them toward the riskier habit.");
        P("");

        H("WHAT THIS APPLICATION DOES");
        P("It removes that tag. That is all it does.");
        P("");
        // Braces in the argument pass straight through P, which makes only the numbered lead-in
        // bold.
        P(@"{\b 1. Clears the files you already have} - scans the folders you choose and removes the Zone Identifier from every file carrying one.");
        P("");
        P(@"{\b 2. Optional background protection} - if you turn it on, a small background program removes the tag from new files as they arrive, so previews keep working without you doing anything.");
        P("");

        H("WHAT IT DOES NOT DO");
        P("- It changes no Windows security settings.");
        P("- It does not disable SmartScreen.");
        P("- It does not disable Office Protected View.");
        P("- It does not disable or interfere with your antivirus.");
        P("- It does not require administrator rights.");
        P("");

        Y("WHAT REMOVING THE TAG MEANS");
        P("Once the tag is gone, Windows no longer treats that file as having come from the internet, so it will not warn you about it again. Your antivirus is unaffected and keeps scanning normally.");
        P("");
        P("That tag is one of the signals Windows uses to decide which files to treat with extra caution. Removing it moves some of that decision from Windows to you. You remain responsible for what you download and open.");
        P("");

        R("WHAT CANNOT BE UNDONE");
        P("Removing a tag is permanent. It cannot be put back.");
        P("");
        P("Background protection is different. You can turn it off at any time from the Protection tab.");
        P("");

        H("WHAT GETS INSTALLED");
        P("If you turn on background protection, this application places a small helper program in your own user folder and registers a scheduled task named File Preview Fixer Watcher, so it starts again when you sign in. No service, no driver, no administrator rights.");
        P("");

        H("SECURITY SOFTWARE NOTICE");
        P("Some security programs warn about any recently released program they have not seen before. This one is new.");
        P("");

        H("AGREEMENT AND LIMITATION OF LIABILITY");
        P("By clicking I Agree and proceeding, you confirm that:");
        P("");
        P("- You own this computer, or you are authorized to install software on it.");
        P("- You understand this application removes the Zone Identifier tag from files in the folders you select, and that removing it is permanent.");
        P("- You understand Windows will no longer warn you about those particular files.");
        P("- You understand that removing the tag moves some of the decision about which files to trust from Windows to you.");
        P("- You accept this software as is, without warranty of any kind.");
        P("");
        P("To the fullest extent permitted by law, RallaRia and TelriRel Jr. accept no liability for any loss or damage arising from the use of this software. Nothing here limits any right you have that cannot be limited by law.");
        P("");
        P("You are using this application voluntarily and at your own risk.");
        P("");
        P("If you do not agree, click Exit now.");
        P("");

        // Closes the group opened by the \rtf1 header; without it the document is unbalanced.
        sb.Append(@"}");
        return sb.ToString();
    }

    /// <summary>
    /// The sequential layout keeps these fields in the order user32 expects for SCROLLINFO.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct SCROLLINFO
    {
        public uint cbSize, fMask;
        public int  nMin, nMax;
        public uint nPage;
        public int  nPos, nTrackPos;
    }

    /// <summary>
    /// Returns false when the query fails, and Check then leaves the button locked.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool GetScrollInfo(nint hwnd, int nBar, ref SCROLLINFO lpsi);
    /// <summary>
    /// Selects the window's own vertical scroll bar.
    /// </summary>
    private const int  SB_VERT = 1;
    /// <summary>
    /// The combination of SIF_RANGE, SIF_PAGE, SIF_POS and SIF_TRACKPOS.
    /// </summary>
    private const uint SIF_ALL = 0x17;
}
