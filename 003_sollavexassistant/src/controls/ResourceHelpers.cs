using System.Runtime.CompilerServices;
using System.Windows.Forms;
using sollavex.data;

namespace sollavex.assistant.controls
{
    /// <summary>
    /// The designer text of a control is its key in the form's UI string section; controls whose
    /// text is no key (or whose string is empty) keep their text. The key is remembered, so a
    /// second call (another language) finds it again.
    /// </summary>
    public static class ResourceHelpers
    {
        private static readonly ConditionalWeakTable<object, string> s_keys = new ConditionalWeakTable<object, string>();

        public static void SetTextFromResource(IniSection res, Control ctrl)
        {
            string skey = s_keys.GetValue(ctrl, o => ((Control)o).Text);
            string stext = string.IsNullOrEmpty(skey) ? null : res[skey].Value;
            if (!string.IsNullOrEmpty(stext))
                ctrl.Text = stext;
            if (ctrl is ToolStrip)
                SetToolStripTextFromResource(res, (ToolStrip)ctrl);
            foreach (Control child in ctrl.Controls)
                SetTextFromResource(res, child);
        }

        public static void SetToolStripTextFromResource(IniSection res, ToolStrip ts)
        {
            SetItemsText(res, ts.Items);
        }

        private static void SetItemsText(IniSection res, ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                string skey = s_keys.GetValue(item, o => ((ToolStripItem)o).Text);
                string stext = string.IsNullOrEmpty(skey) ? null : res[skey].Value;
                if (!string.IsNullOrEmpty(stext))
                    item.Text = stext;
                if (item is ToolStripDropDownItem)
                    SetItemsText(res, ((ToolStripDropDownItem)item).DropDownItems);
            }
        }
    }
}
