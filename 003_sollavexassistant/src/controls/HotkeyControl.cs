using System.Windows.Forms;

namespace sollavex.assistant.controls
{
    /// <summary>
    /// Text box that takes a key with its modifiers (e.g. "Control + F11"); Back or Delete alone
    /// clears it.
    /// </summary>
    public class HotkeyControl : TextBox
    {
        private Keys m_hotkey = Keys.None;
        private Keys m_modifiers = Keys.None;

        public HotkeyControl()
        {
            ShortcutsEnabled = false;
        }

        public Keys Hotkey
        {
            get { return m_hotkey; }
            set { m_hotkey = value; Redraw(); }
        }

        public Keys HotkeyModifiers
        {
            get { return m_modifiers; }
            set { m_modifiers = value; Redraw(); }
        }

        /// <summary>
        /// Key and modifiers as one value, as stored in config.ini.
        /// </summary>
        public Keys FullHotkey
        {
            get { return m_hotkey | m_modifiers; }
            set
            {
                m_hotkey = value & Keys.KeyCode;
                m_modifiers = value & Keys.Modifiers;
                Redraw();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            e.SuppressKeyPress = true;
            if ((e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete) && e.Modifiers == Keys.None)
                FullHotkey = Keys.None;
            else if (e.KeyCode != Keys.ShiftKey && e.KeyCode != Keys.ControlKey && e.KeyCode != Keys.Menu)
                FullHotkey = e.KeyData;
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            e.Handled = true;
        }

        private void Redraw()
        {
            Text = m_hotkey == Keys.None ? Keys.None.ToString() : (m_modifiers == Keys.None ? "" : m_modifiers.ToString().Replace(", ", " + ") + " + ") + m_hotkey;
        }
    }
}
