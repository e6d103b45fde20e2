/*
 * Holds several named colour palettes, indexed by profile number, and moves them to and from the
 * config INI sections named "ColorMap<n>". Every profile starts with the same defaults, and
 * loading only overwrites the keys that are present, so any key missing from the INI keeps its
 * default. Colours are stored as "R,G,B" text, which drops alpha.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using sollavex.data;

namespace sollavex.assistant.client
{
    public class ColorMap
    {
        private List<Dictionary<string, Color>> mColorMap;

        public ColorMap()
        {
            // Four profiles, numbered 0 to 3, are created.
            Init(4);
        }

        /// <summary>
        /// Calling Init again throws away all loaded or changed colours and restores the defaults.
        /// </summary>
        public void Init(int nummaps)
        {
            mColorMap = new List< Dictionary<string, Color> >();

            for (int i=0; i<nummaps; ++i)
            {
                mColorMap.Add(new Dictionary<string, Color>());
                SetDefaults(i);
            }            
        }

        public void SetDefaults(int id)
        {
            // Out-of-range ids above the last profile are ignored.
            if (id >= mColorMap.Count) return;

            SetColorEntry(id, "MenuBG", Color.FromArgb(95, 105, 105));
            SetColorEntry(id, "MenuTXT", Color.FromArgb(190, 190, 190));
            SetColorEntry(id, "ActionBG", Color.FromArgb(110, 110, 110));
            SetColorEntry(id, "ActionTXT", Color.FromArgb(250, 250, 250));
            SetColorEntry(id, "CallBG", Color.FromArgb(255, 255, 255));           
            SetColorEntry(id, "CallTXT", Color.FromArgb(100, 100, 100));
            SetColorEntry(id, "WindowBG1", Color.FromArgb(90, 90, 90));
            SetColorEntry(id, "WindowBG2", Color.FromArgb(0, 0, 0));
        }

        #region color map settings
        public void SetColorEntry(int id, string name, Color col)
        {
            mColorMap[id][name] = col;
        }

        public Color GetColorEntry(int id, string name)
        {
            // Throws if the name was never set; the profile's defaults cover only the eight keys
            // from SetDefaults.
            return mColorMap[id][name];
        }
        #endregion

        #region load from ini
        public void LoadAllProfiles()
        {
            int id;
            foreach (IniSection sec in IniFolder.Config)
            {                
                // A section named "ColorMap2" loads into profile 2. A name like "ColorMapX" fails
                // to parse and is skipped.
                if (sec.Section.StartsWith("ColorMap", StringComparison.InvariantCultureIgnoreCase)
                    && int.TryParse(sec.Section.Substring("ColorMap".Length), out id))
                {
                    LoadColorMap(id, sec.Section);
                }
            }
        }
        public void LoadColorMap(int id, string mapname)
        {
            IniSection sec = IniFolder.Config[mapname];
            foreach (IniValue val in sec)
            {
                try
                {
                    // A value that fails to parse, or an id with no profile, throws here and is
                    // skipped one value at a time.
                    SetColorEntry(id, val.Key, ColorFromRGBString(val.Value));
                }
                catch
                {
                    // do nothing, as usual
                }
            }
        }
        #endregion

        #region save to ini
        public void SaveAllProfiles()
        {
            int id = 0;
            for (id = 0; id < mColorMap.Count; ++id)
            {
                SaveColorMap(id);
            }
        }
        public void SaveColorMap(int id)
        {
            // Profile 0 is written to section "ColorMap0", the same naming LoadAllProfiles reads.
            string section = string.Format("ColorMap{0}", id);
            IniSection sec = IniFolder.Config[section];
            Dictionary<string, Color> cmap = mColorMap[id];
            foreach (KeyValuePair<string, Color> kvp in cmap)
            {
                try
                {
                    // Written as "R,G,B", e.g. "95,105,105", which is the form ColorFromRGBString
                    // reads back.
                    sec[kvp.Key].Value = string.Format("{0},{1},{2}", kvp.Value.R, kvp.Value.G, kvp.Value.B);
                }
                catch
                {
                    // do nothing, as usual
                }
            }
        }
        #endregion

        public Dictionary<string, Color> GetProfile(int id)
        {
            if (id >= mColorMap.Count) return null;
            // Returns the live dictionary, so the caller's changes alter the profile directly.
            return mColorMap[id];     
        }

        public static Color ColorFromRGBString(string str)
        {
            // "10,20,30" gives those RGB values. Fewer than three parts, non-numbers or values
            // outside 0 to 255 throw.
            string[] vals = str.Split(",".ToCharArray());
            return Color.FromArgb(Convert.ToInt16(vals[0]), Convert.ToInt16(vals[1]), Convert.ToInt16(vals[2]));
        }

    }
}
