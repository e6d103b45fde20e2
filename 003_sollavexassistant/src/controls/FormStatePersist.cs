using System;
using System.Drawing;
using System.Windows.Forms;
using sollavex.data;

namespace sollavex.assistant.controls
{
    /// <summary>
    /// Keeps a form's place (and size, when sizable) in the user's data, keyed by the form's name.
    /// </summary>
    public static class FormStatePersist
    {
        /// <summary>
        /// Restores the saved bounds and saves them again whenever the form is hidden or closed.
        /// </summary>
        public static void LoadState(IniSection sec, Form frm)
        {
            string[] parts = sec[frm.Name].Value.Split(',');
            int x, y, w, h;
            if (parts.Length == 4 && int.TryParse(parts[0], out x) && int.TryParse(parts[1], out y)
                && int.TryParse(parts[2], out w) && int.TryParse(parts[3], out h))
            {
                bool bsizable = frm.FormBorderStyle == FormBorderStyle.Sizable || frm.FormBorderStyle == FormBorderStyle.SizableToolWindow;
                Rectangle rc = new Rectangle(x, y, bsizable ? w : frm.Width, bsizable ? h : frm.Height);
                if (Screen.FromRectangle(rc).WorkingArea.IntersectsWith(rc))
                {
                    frm.StartPosition = FormStartPosition.Manual;
                    frm.Bounds = rc;
                }
            }
            frm.VisibleChanged += delegate { if (!frm.Visible) SaveState(sec, frm); };
            frm.FormClosing += delegate { SaveState(sec, frm); };
        }

        private static void SaveState(IniSection sec, Form frm)
        {
            if (frm.WindowState == FormWindowState.Normal)
                sec[frm.Name].Value = string.Format("{0},{1},{2},{3}", frm.Left, frm.Top, frm.Width, frm.Height);
        }
    }
}
