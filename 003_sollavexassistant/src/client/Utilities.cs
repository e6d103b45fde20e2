/*
 * Static helpers for the client UI and SIP session. They pick the presence image for a connection
 * status and size list panels. They check whether a number or connection belongs to the user's own
 * extension. They also open custom-operation URLs, format call durations as H:MM:SS, give the log
 * folder path and reduce phone-number strings to dialable characters.
 */
using System;
using System.Text;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using sollavex.sip;
using sollavex.assistant.controls;
using System.Windows.Forms;

namespace sollavex.assistant.client
{
    internal static class Utilities
    {
        internal static Color Main_Header_Back = OPTheme.ParseColor("#FFFFFF");
        internal static Color Main_Header_Bord = OPTheme.ParseColor("#FFFFFF");
        internal static Color Main_Header_Fore = OPTheme.ParseColor("#606060");
        internal static Color[] SCHEME_COLORS = new Color[10];
        
        /// <summary>
        /// Any status without its own case, like NotRegistered, gets the gray image.
        /// </summary>
        internal static Image GetStateImageFromState(ConStatus cstat)
        {
            switch (cstat)
            {
                case ConStatus.InternalCall:
                    return GDIPlusHelpers.ImageFromResource("roundcube_purple.png");
                case ConStatus.OnACall:
                case ConStatus.AnsweredCall:
                case ConStatus.FaxCall:
                case ConStatus.QueueCall:
                case ConStatus.IVRCall:
                    return GDIPlusHelpers.ImageFromResource("roundcube_blue.png");
                case ConStatus.OtherCall:
                    return GDIPlusHelpers.ImageFromResource("roundcube_cyan.png");
                case ConStatus.Ringing:
                case ConStatus.Calling:
                    return GDIPlusHelpers.ImageFromResource("roundcube_yellow.png");
                case ConStatus.ProfOutOfOffice:
                case ConStatus.ProfCustom2:
                    return GDIPlusHelpers.ImageFromResource("roundcube_orange.png");
                case ConStatus.NotRegistered:
                    return GDIPlusHelpers.ImageFromResource("roundcube_gray.png");
                case ConStatus.DoNotDisturbOFF:
                case ConStatus.ProfAvailable:
                case ConStatus.ProfCustom1:
                    return GDIPlusHelpers.ImageFromResource("roundcube_green.png");
                case ConStatus.DoNotDisturbON:
                case ConStatus.ProfAway:
                    return GDIPlusHelpers.ImageFromResource("roundcube_red.png");
                default:
                    return GDIPlusHelpers.ImageFromResource("roundcube_gray.png");
            }
        }
        
        public static int PanelMinSize
        {
            get { return 75; }
        }
        
        /// <summary>
        /// A collapsed round-border panel keeps its current height. Otherwise, TotalHeight 120 with
        /// vertical padding 10 gives 130, and the floor only applies if TotalHeight is negative.
        /// </summary>
        internal static int CalculateListPanelHeight(AdvancedListView oplv)
        {
            if ((oplv.Parent is OPRoundBorderPanel) && (!(oplv.Parent as OPRoundBorderPanel).Expanded))
                return oplv.Parent.Height;
            int cal_h = 0;
            cal_h = oplv.TotalHeight + oplv.Parent.Padding.Vertical;
            if (cal_h < oplv.Parent.Padding.Vertical)
                cal_h = oplv.Parent.Padding.Vertical;
            return cal_h;
        }
        
        internal static bool IsOwnExtension(string snumber, SIPClientSession sipsess)
        {
            if (sipsess == null || sipsess.Conf == null)
                return false;
            return (sipsess.Conf._user == snumber);
        }
        
        /// <summary>
        /// A connection is the user's own if either end, the source or the connected party, is the
        /// user's own extension.
        /// </summary>
        internal static bool IsOwnConnection(OPActiveConnection opac, SIPClientSession sipsess)
        {
            if (opac == null || sipsess == null || sipsess.Conf == null)
                return false;
            string user = sipsess.Conf._user;
            if ((opac.SourceDN != null) && (opac.SourceDN is OPExtension) && (opac.SourceDN.Number == user))
                return true;
            if ((opac.ConnectedDN != null) && (opac.ConnectedDN is OPExtension) && (opac.ConnectedDN.Number == user))
                return true;
            return false;
        }
        
        internal static void Browse2URL(OPCustomOperation opcop, SIPClientSession sipsess)
        {
            if (sipsess == null)
                return;
            string surl = (string)opcop.GetDataParameter("Browse2URL");
            if (string.IsNullOrEmpty(surl))
                return;
            // "{serverip}" becomes the external server address when MainForm reports a remote
            // location, and the internal one otherwise.
            surl = surl.Replace("{serverip}", MainForm.Root.IsRemoteLocation() ? sipsess.Conf._destip_extern.ToString() : sipsess.Conf._destip.ToString());
            Log.X("Browse URL: {0}", surl);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                Process.Start(surl);
            else // Mono 6 no longer hands a URL to xdg-open itself
                Process.Start("xdg-open", "\"" + surl + "\"");
        }
        
        internal static void UpdateDuration(ALVItem advlvi)
        {
            if (advlvi["cntime"] == null)
                return;
            // A start time in the future is clamped to zero, so the clock never shows a negative
            // time.
            TimeSpan cldur = (DateTime.Now - ((DateTime)advlvi["cntime"]));
            if (cldur.Ticks < 0) cldur = new TimeSpan(0);
            // Hours are total hours, not wrapped at a day: 1 day 2 h 3 min 4 s shows as
            // "26:03:04".
            advlvi["dur"] = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)cldur.TotalHours, cldur.Minutes, cldur.Seconds);            
        }
        
        private static string _baseLogPath;
        public static string BaseLogPath
        {
            get {
                    // Worked out once and cached; later reads return the same string.
                    if (string.IsNullOrEmpty(_baseLogPath))
                    {
                        _baseLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BRIVOLIA Assistant\\Logs");
                    }
                    return _baseLogPath;
                }
        }
        
        /// <summary>
        /// Keeps only digits and '+': "+1 (555) 010" gives "+1555010". char.IsDigit also accepts
        /// digits from other scripts.
        /// </summary>
        public static string StripOfStr(string src)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                foreach (char ch in src)
                {
                    if (char.IsDigit(ch) || (ch == '+')) 
                        sb.Append(ch);
                }
            }catch (Exception exc)
            {
                Log.E("{0}:{1} {2}", exc.GetType().Name, exc.Message, exc.StackTrace);
                // A null input throws in the loop and is returned as given.
                return src;
            }
            return sb.ToString();
        }
    }
}
