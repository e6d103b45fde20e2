/*
 * Wraps a system-wide hotkey: FullKeyCode holds a Keys value with modifier flags, and setting
 * Enabled registers or unregisters it with user32 for the calling thread (a null window) under an
 * id unique to the instance. The Alt, Control and Shift flags become RegisterHotKey's modifier
 * bits and the rest becomes the virtual key. Dispose only unregisters.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using sollavex.sip;

namespace sollavex.win32
{
    public class HotkeyAlreadyInUseException : Exception
    {
    }

    public class HotkeyNotAllowedException : Exception
    {
    }

    /// <summary>
    /// A system wide hotkey (user32 RegisterHotKey) for the calling thread. Where user32 is
    /// absent (Mono) enabling leaves the key unregistered and logs it.
    /// </summary>
    public class Hotkey : IDisposable
    {
        private static int s_lastid = 0;

        /// <summary>
        /// Ids come from a counter shared by all instances, and Interlocked keeps them distinct
        /// across threads; UnregisterHotKey finds the registration by this id.
        /// </summary>
        private readonly int m_id = Interlocked.Increment(ref s_lastid);
        private Keys m_keycode = Keys.None;
        private bool m_registered = false;

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hwnd, int id, uint modifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hwnd, int id);

        public Keys FullKeyCode
        {
            get { return m_keycode; }
            // A change here does not re-register: the old key stays active until Enabled is set
            // false and then true again.
            set { m_keycode = value; }
        }

        public bool Alt
        {
            get { return (m_keycode & Keys.Alt) == Keys.Alt; }
        }

        public bool Shift
        {
            get { return (m_keycode & Keys.Shift) == Keys.Shift; }
        }

        /// <summary>
        /// Registering throws HotkeyAlreadyInUseException when the key cannot be had.
        /// </summary>
        public bool Enabled
        {
            get { return m_registered; }
            set
            {
                try
                {
                    if (value && !m_registered)
                    {
                        // Alt maps to 1, Control to 2 and Shift to 4. For example,
                        // Control|Shift|F5 gives mods 6 and the virtual key Keys.F5 (0x74).
                        uint mods = (Alt ? 1u : 0) | ((m_keycode & Keys.Control) == Keys.Control ? 2u : 0) | (Shift ? 4u : 0);
                        // On failure m_registered stays false, so a later attempt to enable tries
                        // to register again.
                        if (!RegisterHotKey(IntPtr.Zero, m_id, mods, (uint)(m_keycode & Keys.KeyCode)))
                            throw new HotkeyAlreadyInUseException();
                        m_registered = true;
                    }
                    else if (!value && m_registered)
                    {
                        // The result of UnregisterHotKey is not checked, and the flag is cleared
                        // either way.
                        UnregisterHotKey(IntPtr.Zero, m_id);
                        m_registered = false;
                    }
                }
                catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
                {
                    Log.W("Hotkey {0} not registered: {1}", m_keycode, ex.Message);
                }
            }
        }

        public void Dispose()
        {
            Enabled = false;
        }
    }
}
