/*
 * Describes one column of an advanced list: the tag name whose value and image fill the cell, a
 * width percentage, and horizontal and vertical text alignment. Values are fixed at construction
 * and exposed read-only.
 */
using System.Drawing;

namespace sollavex.assistant.controls
{
    public sealed class AdvancedListViewColumn
    {
        private string m_tagname;
        /// <summary>
        /// Stored as given, with no range check.
        /// </summary>
        private int m_widthpercent;
        private StringAlignment m_halign;
        /// <summary>
        /// Vertical alignment defaults to centred, while horizontal alignment keeps the enum
        /// default, Near, unless a constructor sets it.
        /// </summary>
        private StringAlignment m_valign = StringAlignment.Center;

        public AdvancedListViewColumn(string stagname, int iwidthpercent)
        {
            m_tagname = stagname;
            m_widthpercent = iwidthpercent;
        }

        public AdvancedListViewColumn(string stagname, int iwidthpercent, StringAlignment halign)
        {
            m_tagname = stagname;
            m_widthpercent = iwidthpercent;
            m_halign = halign;
        }

        public AdvancedListViewColumn(string stagname, int iwidthpercent, StringAlignment halign, StringAlignment valign)
        {
            m_tagname = stagname;
            m_widthpercent = iwidthpercent;
            m_halign = halign;
            m_valign = valign;
        }

        public string TagName
        {
            get { return m_tagname; }
        }

        public int WidthPercent
        {
            get { return m_widthpercent; }
        }

        public StringAlignment HAlign
        {
            get { return m_halign; }
        }

        public StringAlignment VAlign
        {
            get { return m_valign; }
        }
    }
}
