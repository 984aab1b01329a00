/*
 * A tab control that, outside design mode, answers window message 0x1328 with 1 and skips the base
 * handling.
 */
using System.Windows.Forms;

namespace SolroZo.Outlook.UI.CustomControls
{
    internal class Wizard : TabControl
    {
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x1328 && !DesignMode)
            {
                m.Result = (System.IntPtr)1;
                return;
            }
            base.WndProc(ref m);
        }
    }
}
