/*
 * A rich text box that raises Scrolled after the base control has handled each vertical-scroll,
 * mouse-wheel or key-down message, so listeners see the new position.
 */
using System;
using System.Windows.Forms;

namespace FilePreviewFixer;

internal class ScrollNotifyRichTextBox : RichTextBox
{
    private const int WM_VSCROLL    = 0x0115;
    private const int WM_MOUSEWHEEL = 0x020A;
    private const int WM_KEYDOWN    = 0x0100;

    public event EventHandler? Scrolled;

    protected override void WndProc(ref Message m)
    {
        base.WndProc(ref m);
        if (m.Msg == WM_VSCROLL || m.Msg == WM_MOUSEWHEEL || m.Msg == WM_KEYDOWN)
            Scrolled?.Invoke(this, EventArgs.Empty);
    }
}
