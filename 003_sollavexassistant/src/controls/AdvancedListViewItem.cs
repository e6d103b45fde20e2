/*
 * Implements one node of an owner-drawn tree list. It holds named tag values, images and per-tag
 * colors, and measures and paints itself either as one text block or cell by cell across columns.
 * Measuring caches the last text, width and height, and painting records the image and cell
 * rectangles per column tag. Setting a tag or image that a column or text tag shows re-sorts the
 * owning container when auto-sort allows it, then invalidates the list. Font, text tag names and
 * columns fall back to the parent list or the nearest ancestor that defines them, and the
 * container sets the parent links when the item is added.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace sollavex.assistant.controls
{
    /// <summary>
    /// Inputs for measuring one item's height: the Graphics to measure with, the available width,
    /// and the column, which is null when the whole item is measured as one text block.
    /// </summary>
    public class MeasureAdvancedListViewItemEventArgs
    {
        private Graphics m_graphics;
        private int m_width;
        private AdvancedListViewItem m_advlvi;
        private AdvancedListViewColumn m_column;

        public MeasureAdvancedListViewItemEventArgs(AdvancedListViewItem advlvi, Graphics g, int width, AdvancedListViewColumn column)
        {
            this.m_graphics = g;
            this.m_width = width;
            this.m_advlvi = advlvi;
            this.m_column = column;
        }

        public Graphics Graphics
        {
            get { return m_graphics; }
        }

        public int Width
        {
            get { return m_width; }
        }

        public AdvancedListViewItem Item
        {
            get { return m_advlvi; }
        }

        public AdvancedListViewColumn Column
        {
            get { return m_column; }
        }
    }

    /// <summary>
    /// Inputs for painting the item, or one of its cells, into Bounds; Column is null when the
    /// whole item is drawn as one text block.
    /// </summary>
    public class DrawAdvancedListViewItemEventArgs
    {
        private Graphics m_graphics;
        private Rectangle m_bounds;
        private AdvancedListViewItem m_advlvi;
        private AdvancedListViewColumn m_column;

        public DrawAdvancedListViewItemEventArgs(AdvancedListViewItem advlvi, Graphics g, Rectangle bounds, AdvancedListViewColumn column)
        {
            this.m_graphics = g;
            this.m_bounds = bounds;
            this.m_advlvi = advlvi;
            this.m_column = column;
        }

        public Graphics Graphics
        {
            get { return m_graphics; }
        }

        public Rectangle Bounds
        {
            get { return m_bounds; }
        }

        public AdvancedListViewItem Item
        {
            get { return m_advlvi; }
        }

        public AdvancedListViewColumn Column
        {
            get { return m_column; }
        }
    }

    public class AdvancedListViewItem
    {
        /// <summary>
        /// A handler's return value is used as the item's height and replaces the built-in
        /// measurement.
        /// </summary>
        public delegate int MeasureAdvancedListViewItemEventHandler(object sender, MeasureAdvancedListViewItemEventArgs e);

        public delegate void DrawAdvancedListViewItemEventHandler(object sender, DrawAdvancedListViewItemEventArgs e);
        /// <summary>
        /// Each item builds its own default colors from this shared instance when it is
        /// constructed.
        /// </summary>
        static private EntityColors s_defaultcolors = new EntityColors();
        /// <summary>
        /// Measurement cache: the last height is reused while the same text is measured at the same
        /// width; -1 means nothing has been measured yet.
        /// </summary>
        private int m_lastwidth = -1;
        private int m_lastheight = -1;
        private string m_lasttext = string.Empty;
        private EntityColors m_defaultcolors = new EntityColors(s_defaultcolors);
        private Rectangle m_bounds = Rectangle.Empty;
        private Rectangle m_expbtnbounds = Rectangle.Empty;
        /// <summary>
        /// Filled by OnDrawItem with the last drawn image rectangle and cell rectangle for each
        /// column tag name.
        /// </summary>
        internal Dictionary<string, Rectangle> m_imagebounds = new Dictionary<string, Rectangle>();
        internal Dictionary<string, Rectangle> m_colbounds = new Dictionary<string, Rectangle>();
        private Dictionary<string, object> m_tags = new Dictionary<string, object>();
        private Dictionary<string, Image> m_images = new Dictionary<string, Image>();
        private Dictionary<string, EntityColors> m_itemcolors = new Dictionary<string, EntityColors>();
        /// <summary>
        /// Null means the parent list's text tag names are used.
        /// </summary>
        private List<string> m_texttagnames;
        /// <summary>
        /// Used only when no ancestor item has a column list of its own.
        /// </summary>
        private List<AdvancedListViewColumn> m_columns;

        private Font m_font = null;
        private bool m_drawsticky = false;
        private bool m_expanded = true;
        private bool m_showexpandbtn = true;
        private bool m_forceshowexpandbtn = false;
        private bool m_visible = true;
        private int m_childmaxcols = -1;
        private bool m_indentchildren = true;

        internal bool m_selected = false;
        /// <summary>
        /// These links are set by the container's Add and Insert; m_parentlist is otherwise filled
        /// lazily by ParentList.
        /// </summary>
        internal AdvancedListViewItemContainer m_subitems = null;
        internal AdvancedListViewItemContainer m_container = null;
        internal AdvancedListView m_parentlist = null;
        internal AdvancedListViewItem m_parentitem = null;

        /// <summary>
        /// The tags, images and item colors go into fresh dictionaries, but the stored objects are
        /// shared, as are the column objects and the text tag name list, so AddTextTag on one item
        /// also changes the other. Container, parent links, selection, sort flag and cached bounds
        /// are not copied, so the copy starts detached.
        /// </summary>
        public AdvancedListViewItem(AdvancedListViewItem advlvi)
        {
            // copy tags
            if (advlvi.m_tags != null)
            {
                foreach (KeyValuePair<string, object> kvp in advlvi.m_tags)
                {
                    m_tags.Add(kvp.Key, kvp.Value);
                }
            }

            // copy images
            if (advlvi.m_images != null)
            {
                foreach (KeyValuePair<string, Image> kvp in advlvi.m_images)
                {
                    m_images.Add(kvp.Key, kvp.Value);
                }
            }

            // copy item colors
            if (advlvi.m_itemcolors != null)
            {
                foreach (KeyValuePair<string, EntityColors> kvp in advlvi.m_itemcolors)
                {
                    m_itemcolors.Add(kvp.Key, kvp.Value);
                }
            }

            // copy columns
            if (advlvi.m_columns != null)
            {
                foreach (AdvancedListViewColumn alvc in advlvi.m_columns)
                {
                    AddColumn(alvc);
                }
            }

            // some standard properties
            m_font = advlvi.m_font;
            m_drawsticky = advlvi.m_drawsticky;
            m_expanded = advlvi.m_expanded;
            m_showexpandbtn = advlvi.m_showexpandbtn;
            m_forceshowexpandbtn = advlvi.m_forceshowexpandbtn;
            m_defaultcolors = new EntityColors(advlvi.m_defaultcolors);
            m_texttagnames = advlvi.m_texttagnames;
            m_visible = advlvi.m_visible;
            m_childmaxcols = advlvi.m_childmaxcols;
            m_indentchildren = advlvi.m_indentchildren;
        }

        /// <summary>
        /// Builds an item from alternating name/value arguments. For example, ("Name", "a", "Age",
        /// 3) stores Name="a" and Age=3. Null or empty input gives an empty item. Names are
        /// converted with ToString, and because the new item has no list yet, no sort or redraw
        /// happens.
        /// </summary>
        public AdvancedListViewItem(params object[] itempairs)
        {
            if (itempairs == null || itempairs.Length == 0)
            {
                return;
            }

            // list of pairs?
            if ((itempairs.Length & 0x01) == 0x01)
            {
                throw new ArgumentException("Number of parameters must be even", "itempairs");
            }

            for (int ii = 0; ii < itempairs.Length; ii += 2)
            {
                this[itempairs[ii].ToString()] = itempairs[ii + 1];
            }
        }

        public event MeasureAdvancedListViewItemEventHandler MeasureItem;

        /// <summary>
        /// Returns -1 for an item with no parent item; otherwise it is the item's position in the
        /// parent's SubItems.
        /// </summary>
        public int Index
        {
            get
            {
                if (ParentItem == null)
                {
                    return -1;
                }
                return ParentItem.SubItems.IndexOf(this);
            }
        }

        /// <summary>
        /// Joins values with no separator and trims only the ends. Without text tag names, all tag
        /// values are joined in dictionary order. Because "$_" names return their own literal text,
        /// text tags "First", "$_ ", "Last" give "First Last".
        /// </summary>
        public string Text
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (TextTagNames.Count == 0)
                {
                    foreach (object o in m_tags.Values)
                    {
                        if (o != null)
                        {
                            sb.Append(o.ToString());
                        }
                    }
                }
                else
                {
                    foreach (string sTag in TextTagNames)
                    {
                        object o = this.Tag(sTag);
                        if (o != null)
                        {
                            sb.Append(o.ToString());
                        }
                    }
                }
                return sb.ToString().Trim();
            }
        }

        /// <summary>
        /// A MeasureItem handler replaces the built-in measurement completely and receives the
        /// parent list as sender. In the built-in measurement, a column cell's height is the larger
        /// of its image height and its wrapped text height, with the text measured in the width
        /// left after the image plus a 2-pixel gap. For example, a 16-pixel image in width 100
        /// leaves 82 pixels for text, and 13-pixel text gives a height of 16.
        /// </summary>
        public int OnMeasureItem(MeasureAdvancedListViewItemEventArgs e)
        {
            if (MeasureItem != null)
                return MeasureItem(ParentList, e);

            int height = 0;
            int width = e.Width;
            using (StringFormat sf = new StringFormat())
            {
                if (e.Column == null)
                {
                    sf.Alignment = StringAlignment.Near;
                    sf.LineAlignment = StringAlignment.Near;
                    // Text is rebuilt here and compared with the cached text, so the cache stays
                    // valid only while the text, the width and a positive cached height all match.
                    if (m_lasttext == this.Text && m_lastheight > 0 && m_lastwidth == width)
                    {
                        return m_lastheight;
                    }
                    // MeasureString wraps at the given width; the int cast truncates, so 15.8
                    // becomes 15.
                    SizeF szf = e.Graphics.MeasureString(Text, Font, width, sf);
                    if ((int)szf.Height > height)
                    {
                        height = (int)szf.Height;
                    }
                    m_lasttext = Text;
                }
                else
                {
                    sf.Alignment = e.Column.HAlign;
                    sf.LineAlignment = e.Column.VAlign;

                    // get image if there is one
                    Image image = this.Images(e.Column.TagName);
                    // Width is reduced here before it is stored at the end, so the cache key is
                    // the text width, which matches the check below.
                    if (image != null)
                    {
                        height = image.Height;
                        width -= image.Width + 2;
                    }
                    object o = this.Tag(e.Column.TagName);
                    // With no text, the image height alone is stored; a cell with neither image
                    // nor text stores 0, which never satisfies the cache check.
                    if (o != null && !string.IsNullOrEmpty(o.ToString()))
                    {
                        string str = o.ToString();
                        // The cache holds the text last measured by either branch.
                        if (m_lasttext == str && m_lastheight > 0 && m_lastwidth == width)
                        {
                            return m_lastheight;
                        }
                        SizeF szf = e.Graphics.MeasureString(str, Font, width, sf);
                        if ((int)szf.Height > height)
                        {
                            height = (int)szf.Height;
                        }
                        m_lasttext = str;
                    }
                }
            }
            m_lastwidth = width;
            m_lastheight = height;
            return height;
        }

        public event DrawAdvancedListViewItemEventHandler DrawItem;



        /// <summary>
        /// A DrawItem handler replaces the built-in painting, and then m_colbounds and
        /// m_imagebounds are not updated. Built-in painting draws Text with ForeColor at the top
        /// left when there is no column. For a column cell it records the cell, places the image by
        /// the column's alignment, and draws the tag text in the remaining space using that tag's
        /// colors.
        /// </summary>
        public void OnDrawItem(DrawAdvancedListViewItemEventArgs e)
        {
            if (DrawItem != null)
            {
                DrawItem(ParentList, e);
            }
            else
            {
                using (StringFormat sf = new StringFormat())
                {
                    Rectangle bounds = e.Bounds;
                    if (e.Column == null)
                    {
                        e.Graphics.TextRenderingHint = ControlDrawingParameters.TextRenderingHint;
                        GDIPlusHelpers.DrawText(e.Graphics, this.Text, bounds, Padding.Empty, Font, ForeColor, StringAlignment.Near, StringAlignment.Near, 0);
                    }
                    else
                    {
                        // The cell rectangle is recorded before drawing, so it is kept even when
                        // the cell has no image or text.
                        m_colbounds[e.Column.TagName] = bounds;
                        Rectangle txtrect;
                        object o = this.Tag(e.Column.TagName);
                        // get image if there is one
                        Image image = this.Images(e.Column.TagName);
                        if (image != null)
                        {
                            // The image takes its width plus a 2-pixel gap from the text area.
                            int iPostImageSpace = image.Width + 2;
                            int top = bounds.Top;
                            // Near keeps the cell's top. For a cell with top 10 and height 20 and
                            // a 16-pixel image, Center gives 10 + 2 = 12 and Far gives 30 - 16 =
                            // 14.
                            switch (e.Column.VAlign)
                            {
                                case StringAlignment.Center:
                                    top = bounds.Top + ((bounds.Height - image.Height) / 2);
                                    break;
                                case StringAlignment.Far:
                                    top = bounds.Bottom - image.Height;
                                    break;
                            }

                            // An image with no text in a centred column is centred horizontally in
                            // the cell.
                            if ((o == null || string.IsNullOrEmpty(o.ToString())) && e.Column.HAlign == StringAlignment.Center)
                            {
                                txtrect = new Rectangle(bounds.Left + ((bounds.Width - image.Width) / 2), top, image.Width, image.Height);
                                bounds = new Rectangle(bounds.Left, bounds.Top, bounds.Width - iPostImageSpace, bounds.Height);
                            }
                            else if (e.Column.HAlign == StringAlignment.Far)
                            {
                                txtrect = new Rectangle(bounds.Right - image.Width, top, image.Width, image.Height);
                                bounds = new Rectangle(bounds.Left, bounds.Top, bounds.Width - iPostImageSpace, bounds.Height);
                            }
                            else
                            {
                                txtrect = new Rectangle(bounds.Left, top, image.Width, image.Height); // needed to calc hot areas
                                e.Graphics.DrawImageUnscaled(image, bounds.Left, top);
                                bounds = new Rectangle(bounds.Left + iPostImageSpace, bounds.Top, bounds.Width - iPostImageSpace, bounds.Height);
                            }

                            // draw image
                            e.Graphics.DrawImageUnscaled(image, txtrect.X, txtrect.Y);

                            // save bounds
                            m_imagebounds[e.Column.TagName] = txtrect;
                        }

                        if (o != null && !string.IsNullOrEmpty(o.ToString()))
                        {
                            e.Graphics.TextRenderingHint = ControlDrawingParameters.TextRenderingHint;
                            // GetItemColors falls back to the item's defaults without creating a
                            // per-tag entry.
                            GDIPlusHelpers.DrawText(e.Graphics, o.ToString(), bounds, Padding.Empty, Font, this.GetItemColors(e.Column.TagName).ForeColor, e.Column.HAlign, e.Column.VAlign, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Items read these only when constructed, through new EntityColors(s_defaultcolors).
        /// </summary>
        public static EntityColors GlobalDefaultColors
        {
            get { return s_defaultcolors; }
        }

        public EntityColors DefaultColors
        {
            get { return m_defaultcolors; }
        }

        /// <summary>
        /// These change the item's own defaults, which GetItemColors falls back to and new
        /// ItemColors entries are built from.
        /// </summary>
        public Color BackColor
        {
            get { return m_defaultcolors.BackColor; }
            set { m_defaultcolors.BackColor = value; }
        }

        public Color ForeColor
        {
            get { return m_defaultcolors.ForeColor; }
            set { m_defaultcolors.ForeColor = value; }
        }

        public Color BorderColor
        {
            get { return m_defaultcolors.BorderColor; }
            set { m_defaultcolors.BorderColor = value; }
        }

        /// <summary>
        /// Plain storage; nothing in this class computes these rectangles.
        /// </summary>
        public Rectangle Bounds
        {
            get { return m_bounds; }
            set { m_bounds = value; }
        }
        
        public Rectangle ExpandButtonBounds
        {
            get { return m_expbtnbounds; }
            set { m_expbtnbounds = value; }
        }

        /// <summary>
        /// Appends names, duplicates included, so a repeated name contributes its value twice to
        /// Text. The first call creates the item's own list, after which the list-wide names no
        /// longer apply to this item.
        /// </summary>
        public void AddTextTag(params string[] stagnames)
        {
            if (m_texttagnames == null)
            {
                m_texttagnames = new List<string>();
            }
            foreach (string sTag in stagnames)
            {
                m_texttagnames.Add(sTag);
            }
        }

        /// <summary>
        /// Falls back to the parent list's names when the item has none of its own.
        /// </summary>
        private List<string> TextTagNames
        {
            get
            {
                if (m_texttagnames != null)
                {
                    return m_texttagnames;
                }
                return ParentList.m_texttagnames;
            }
        }

        /// <summary>
        /// Does nothing when ParentItem is null; the container's Remove handles selection and
        /// re-sorting.
        /// </summary>
        public void Remove()
        {
            if (ParentItem != null)
            {
                ParentItem.SubItems.Remove(this);
            }
        }

        /// <summary>
        /// A null column is ignored, but the list is still created, so descendants see an empty
        /// column list instead of looking further up.
        /// </summary>
        public void AddColumn(AdvancedListViewColumn alvc)
        {
            if (m_columns == null)
            {
                m_columns = new List<AdvancedListViewColumn>();
            }
            if (alvc != null)
            {
                m_columns.Add(alvc);
            }
        }

        /// <summary>
        /// The nearest ancestor with a column list wins over the item's own list. For example, if
        /// the grandparent has columns, the parent has none and this item has its own, the
        /// grandparent's columns are used. The item's own list applies only when no ancestor has
        /// one.
        /// </summary>
        internal List<AdvancedListViewColumn> Columns
        {
            get
            {
                AdvancedListViewItem p = null;
                for (p = ParentItem; p != null; p = p.ParentItem)
                {
                    if (p.m_columns != null)
                    {
                        break;
                    }
                }
                if (p == null || p.m_columns == null)
                {
                    return m_columns;
                }
                return p.m_columns;
            }
        }

        /// <summary>
        /// Resolves to the item's own font, then the list's font, then the system dialog font.
        /// </summary>
        public Font Font
        {
            get
            {
                Font retfont = null;
                retfont = m_font;
                if (retfont == null && ParentList != null)
                {
                    retfont = ParentList.Font;
                }
                if (retfont == null)
                {
                    retfont = System.Drawing.SystemFonts.DialogFont;
                }
                return retfont;
            }
            set { m_font = value; }
        }

        public object this[string sname]
        {
            get { return this.Tag(sname); }
            set { this.Tag(sname, value); }
        }

        /// <summary>
        /// A name starting with "$_" returns the rest of the name as a literal, so "$_ / " gives "
        /// / ". Unknown names give null.
        /// </summary>
        public object Tag(string sname)
        {
            if (sname.StartsWith("$_"))
            {
                return sname.Substring(2);
            }
            object o;
            if (!m_tags.TryGetValue(sname, out o))
            {
                return null;
            }
            return o;
        }

        /// <summary>
        /// "$_" names cannot be stored. A tag shown by an effective column, or by a text tag when
        /// there are no columns, re-sorts the container when both its AutoSort and this item's
        /// SortEnabled are true, then invalidates the list. Any other tag is stored without a
        /// redraw.
        /// </summary>
        public void Tag(string sname, object obj)
        {
            if (sname.StartsWith("$_"))
            {
                return;
            }
            m_tags[sname] = obj;
            if (ParentList != null)
            {
                if (Columns != null && Columns.Count > 0)
                {
                    foreach (AdvancedListViewColumn alvc in Columns)
                    {
                        if (alvc.TagName == sname)
                        {
                            if (Container != null && Container.AutoSort && SortEnabled)
                            {
                                Container.Sort();
                            }
                            ParentList.Invalidate();
                            break;
                        }
                    }
                }
                else
                {
                    foreach (string sTag in this.TextTagNames)
                    {
                        if (sTag == sname)
                        {
                            if (Container != null && Container.AutoSort && SortEnabled)
                            {
                                Container.Sort();
                            }
                            ParentList.Invalidate();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike Tag, there is no "$_" literal handling here; unknown names give null.
        /// </summary>
        public Image Images(string sname)
        {
            Image img;
            if (!m_images.TryGetValue(sname, out img))
            {
                return null;
            }
            return img;
        }

        /// <summary>
        /// Works like the Tag setter, except that without columns every image change re-sorts and
        /// invalidates, whatever the name.
        /// </summary>
        public void Images(string sname, Image img)
        {
            if (sname.StartsWith("$_"))
            {
                return;
            }
            m_images[sname] = img;
            if (ParentList != null)
            {
                if (Columns != null && Columns.Count > 0)
                {
                    foreach (AdvancedListViewColumn alvc in Columns)
                    {
                        if (alvc.TagName == sname)
                        {
                            if (Container != null && Container.AutoSort && SortEnabled)
                            {
                                Container.Sort();
                            }
                            ParentList.Invalidate();
                            break;
                        }
                    }
                }
                else
                {
                    if (Container != null && Container.AutoSort && SortEnabled)
                    {
                        Container.Sort();
                    }
                    ParentList.Invalidate();
                }
            }
        }

        /// <summary>
        /// Creates and stores an entry on first request, built from the item's current defaults, so
        /// callers can change colors for one tag; GetItemColors is the read-only lookup.
        /// </summary>
        public EntityColors ItemColors(string sname)
        {
            EntityColors colors;
            if (!m_itemcolors.TryGetValue(sname, out colors))
            {
                colors = new EntityColors(m_defaultcolors);
                m_itemcolors[sname] = colors;
            }
            return colors;
        }

        /// <summary>
        /// A missing or null entry falls back to the item's default colors.
        /// </summary>
        internal EntityColors GetItemColors(string sname)
        {
            EntityColors colors;
            if (!m_itemcolors.TryGetValue(sname, out colors))
            {
                colors = null;
            }
            if (colors == null)
            {
                return m_defaultcolors;
            }
            return colors;
        }

        public bool DrawSticky
        {
            get { return m_drawsticky; }
            set { m_drawsticky = value; }
        }

        public bool ShowExpandButton
        {
            get { return m_showexpandbtn; }
            set { m_showexpandbtn = value; }
        }
        public bool ForceShowExpandButton
        {
            get { return m_forceshowexpandbtn; }
            set { m_forceshowexpandbtn = value; }
        }

        /// <summary>
        /// Every assignment notifies, even one that keeps the same value, but only when
        /// m_parentlist is already set; for a sub-item that field is filled by the first read of
        /// ParentList.
        /// </summary>
        public bool Expanded
        {
            get { return m_expanded; }
            set
            {
                m_expanded = value;
                if (m_parentlist != null)
                {
                    m_parentlist.OnExpandedStatusChanged(new AdvancedListViewItemChangedEventArgs(this));
                }
            }
        }

        public bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; }
        }

        public int ChildrenMaxColumns
        {
            get { return m_childmaxcols; }
            set { m_childmaxcols = value; }
        }

        public bool IndentChildren
        {
            get { return m_indentchildren; }
            set { m_indentchildren = value; }
        }

        public bool Selected
        {
            get { return m_selected; }
            // True makes this item the list's selected item; false clears the selection when it is
            // this item. m_selected is written by the list.
            set
            {
                if (ParentList != null && (value || ParentList.SelectedItem == this))
                {
                    ParentList.SelectedItem = value ? this : null;
                }
            }
        }

        /// <summary>
        /// Container code reads m_subitems directly, so walks and searches do not create empty
        /// containers.
        /// </summary>
        public AdvancedListViewItemContainer SubItems
        {
            get
            {
                if (m_subitems == null)
                {
                    // create when requested, saves overhead
                    m_subitems = new AdvancedListViewItemContainer(this);
                }
                return m_subitems;
            }
        }

        public AdvancedListViewItemContainer Container
        {
            get { return m_container; }
        }

        /// <summary>
        /// On first read the list is taken from the parent item's chain and cached; it is null when
        /// neither link is set.
        /// </summary>
        public AdvancedListView ParentList
        {
            get
            {
                if (m_parentlist == null && m_parentitem != null)
                {
                    m_parentlist = m_parentitem.ParentList;
                }
                return m_parentlist;
            }
        }

        public AdvancedListViewItem ParentItem
        {
            get { return m_parentitem; }
        }

        /// <summary>
        /// With names, only those tags are tested, and "$_" names test their literal text. Without
        /// names, every tag value is tested. Null values are skipped, and the first match returns
        /// true.
        /// </summary>
        public bool Match(Regex rgx, params string[] stagnames)
        {
            if (stagnames.Length > 0)
            {
                foreach (string sName in stagnames)
                {
                    object o = this.Tag(sName);
                    if (o != null && rgx.IsMatch(o.ToString()))
                    {
                        return true;
                    }
                }
            }
            else
            {
                foreach (object o in m_tags.Values)
                {
                    if (o != null && rgx.IsMatch(o.ToString()))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Every tag of the pattern item must exist here with the same runtime type and must
        /// compare equal by Equals for value types, by CompareTo for IComparable, and by ToString.
        /// A pattern with no tags matches any item. An int 3 in the pattern fails against a long 3
        /// here on type alone.
        /// </summary>
        public bool Match(AdvancedListViewItem advlvi)
        {
            if (advlvi == null)
            {
                return false;
            }
            foreach (KeyValuePair<string, object> kvp in advlvi.m_tags)
            {
                object o = this.Tag(kvp.Key);
                if (o == null || kvp.Value == null)
                {
                    return false;
                }
                if (o.GetType() != kvp.Value.GetType())
                {
                    return false;
                }
                if (o.GetType().IsValueType && !o.Equals(kvp.Value))
                {
                    return false;
                }
                if (o is IComparable && (o as IComparable).CompareTo(kvp.Value) != 0)
                {
                    return false;
                }
                if (o.ToString() != kvp.Value.ToString())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// When false, tag and image changes and Add do not trigger a sort for this item, but sorts
        /// started elsewhere still reorder it.
        /// </summary>
        bool _sortEnabled = true;
        public bool SortEnabled { get { return _sortEnabled; } set { _sortEnabled = value; } }
    }
}
