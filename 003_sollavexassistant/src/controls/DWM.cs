using System;
using System.Runtime.InteropServices;

namespace sollavex.assistant.controls
{
    public static class DWM
    {
        [DllImport("dwmapi.dll")]
        private static extern int DwmIsCompositionEnabled(out bool benabled);

        private static bool s_nodwm;

        /// <summary>
        /// Desktop composition is on; false where dwmapi is absent (before Vista, Mono).
        /// </summary>
        public static bool IsEnabled
        {
            get
            {
                if (s_nodwm)
                    return false;
                try
                {
                    bool benabled;
                    return DwmIsCompositionEnabled(out benabled) == 0 && benabled;
                }
                catch (Exception)
                {
                    s_nodwm = true;
                    return false;
                }
            }
        }
    }
}
