using System.Windows.Forms;
using sollavex.data;

namespace sollavex.assistant.controls
{
    /// <summary>
    /// The designer text of a control is its key in the form's UI string section; controls whose
    /// text is no key (or whose string is empty) keep their text.
    /// </summary>
    public static class ResourceHelpers
    {
        public static void SetTextFromResource(IniSection res, Control ctrl)
        {
            string stext = string.IsNullOrEmpty(ctrl.Text) ? null : res[ctrl.Text].Value;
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
                string stext = string.IsNullOrEmpty(item.Text) ? null : res[item.Text].Value;
                if (!string.IsNullOrEmpty(stext))
                    item.Text = stext;
                if (item is ToolStripDropDownItem)
                    SetItemsText(res, ((ToolStripDropDownItem)item).DropDownItems);
            }
        }
    }
}
