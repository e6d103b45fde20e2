using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace sollavex.assistant.controls
{
    /// <summary>
    /// Names of the theme colours the controls use besides the panel levels.
    /// </summary>
    public static class OPThemeColors
    {
        public const string ControlText = "ControlText";
        public const string Hover = "Hover";
        public const string HoverBorder = "HoverBorder";
        public const string HoverText = "HoverText";
        public const string Highlight = "Highlight";
        public const string HighlightBorder = "HighlightBorder";
        public const string HighlightText = "HighlightText";
    }

    /// <summary>
    /// Theme colours (C) and metrics in virtual pixels (M) by name; panel entries exist for levels
    /// 1 to 3, e.g. "L2RoundPanelBack".
    /// </summary>
    public static class OPTheme
    {
        private static Dictionary<string, Color> s_colors = new Dictionary<string, Color>();
        private static Dictionary<string, int> s_metrics = new Dictionary<string, int>();

        static OPTheme()
        {
            string[] backs = { "#F4F4F4", "#FFFFFF", "#F9F9F9" };
            for (int i = 1; i <= 3; i++)
            {
                s_colors["L" + i + "RoundPanelBack"] = ParseColor(backs[i - 1]);
                s_colors["L" + i + "RoundPanelBorder"] = ParseColor("#C8C8C8");
                s_colors["L" + i + "RoundPanelTitle"] = ParseColor("#606060");
                s_metrics["L" + i + "RoundPanelDiameter"] = 12;
            }
            s_colors[OPThemeColors.ControlText] = ParseColor("#303030");
            s_colors[OPThemeColors.Hover] = ParseColor("#DDEBF7");
            s_colors[OPThemeColors.HoverBorder] = ParseColor("#7DA2CE");
            s_colors[OPThemeColors.HoverText] = ParseColor("#000000");
            s_colors[OPThemeColors.Highlight] = ParseColor("#B8D6FB");
            s_colors[OPThemeColors.HighlightBorder] = ParseColor("#3C7FB1");
            s_colors[OPThemeColors.HighlightText] = ParseColor("#000000");
        }

        public static Color C(string sname)
        {
            return s_colors[sname];
        }

        public static int M(string sname)
        {
            return s_metrics[sname];
        }

        /// <summary>
        /// "#RRGGBB", or "#AARRGGBB" with alpha.
        /// </summary>
        public static Color ParseColor(string scolor)
        {
            int argb = int.Parse(scolor.TrimStart('#'), NumberStyles.HexNumber);
            return Color.FromArgb(scolor.Length > 7 ? argb : (int)(0xFF000000 | (uint)argb));
        }
    }
}
