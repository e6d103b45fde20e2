using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace sollavex.assistant.controls
{
	/// <summary>
	/// Information for measuring a list item
	/// </summary>
	public class MeasureItemEventArgs
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="advlvi">List view item</param>
		/// <param name="g">Grpahics surface</param>
		/// <param name="width">Width requested</param>
		public MeasureItemEventArgs(ALVItem advlvi, Graphics g, int width, ALVColumn column)
		{
			m_graphics = g;
			m_width = width;
			m_advlvi = advlvi;
			m_column = column;
		}

		/// <summary>
		/// Gets the graphics surface for the draw
		/// </summary>
		public Graphics Graphics
		{
			get
			{
				return m_graphics;
			}
		}

		/// <summary>
		/// Amount of width available for drawing
		/// </summary>
		public int Width
		{
			get
			{
				return m_width;
			}
		}

		/// <summary>
		/// List item on which the callback applies
		/// </summary>
		public ALVItem Item
		{
			get
			{
				return m_advlvi;
			}
		}

		/// <summary>
		/// List column on which the callback applies
		/// </summary>
		public ALVColumn Column
		{
			get
			{
				return m_column;
			}
		}

		private Graphics m_graphics;
		private int m_width;
		private ALVItem m_advlvi;
		private ALVColumn m_column;
	}

	/// <summary>
	/// Interactive list draw
	/// </summary>
	public class DrawItemEventArgs
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="advlvi">List view item</param>
		/// <param name="g">Graphics surface</param>
		/// <param name="bounds">Suggested draw bounds</param>
		public DrawItemEventArgs(ALVItem advlvi, Graphics g, Rectangle bounds, ALVColumn column)
		{
			m_graphics = g;
			m_bounds = bounds;
			m_advlvi = advlvi;
			m_column = column;
		}

		/// <summary>
		/// The drawing surface
		/// </summary>
		public Graphics Graphics
		{
			get
			{
				return m_graphics;
			}
		}

		/// <summary>
		/// Bounds suggested drawing bounds
		/// </summary>
		public Rectangle Bounds
		{
			get
			{
				return m_bounds;
			}
		}

		/// <summary>
		/// List item being drawn
		/// </summary>
		public ALVItem Item
		{
			get
			{
				return m_advlvi;
			}
		}

		/// <summary>
		/// Drawing column being drawn
		/// </summary>
		public ALVColumn Column
		{
			get
			{
				return m_column;
			}
		}

		private Graphics m_graphics;
		private Rectangle m_bounds;
		private ALVItem m_advlvi;
		private ALVColumn m_column;
	}

	/// <summary>
	/// Color information for item entity
	/// </summary>
	public class EntityColors
	{
		/// <summary>
		/// Item background color
		/// </summary>
		public Color BackColor = Color.White;
		/// <summary>
		/// Text fore color
		/// </summary>
		public Color ForeColor = Color.Black;
		/// <summary>
		/// Border line color
		/// </summary>
		public Color BorderColor = Color.Black;

		/// <summary>
		/// Default constructor
		/// </summary>
		public EntityColors()
		{
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="ec">Source color information</param>
		public EntityColors(EntityColors ec)
		{
			BackColor = ec.BackColor;
			BorderColor = ec.BorderColor;
			ForeColor = ec.ForeColor;
		}
	}

	/// <summary>
	/// Specialized item for advanced list view
	/// </summary>
	public class ALVItem
	{
		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="advlvi">Source item</param>
		public ALVItem(ALVItem advlvi)
		{
			if (advlvi.m_tags != null)
			{
				foreach(KeyValuePair<string, object> kvp in advlvi.m_tags)
				{
					m_tags.Add(kvp.Key, kvp.Value);
				}
			}

			if (advlvi.m_images != null)
			{
				foreach(KeyValuePair<string, Image> kvp in advlvi.m_images)
				{
					m_images.Add(kvp.Key, kvp.Value);
				}
			}

			if (advlvi.m_itemcolors != null)
			{
				foreach(KeyValuePair<string, EntityColors> kvp in advlvi.m_itemcolors)
				{
					m_itemcolors.Add(kvp.Key, kvp.Value);
				}
			}

			if (advlvi.m_columns != null)
			{
				foreach(ALVColumn col in advlvi.m_columns)
				{
					AddColumn(col);
				}
			}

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
		/// Num items ctor
		/// </summary>
		/// <param name="itempairs">Name, value pairs</param>
		public ALVItem(params object[] itempairs)
		{
			if (itempairs == null || itempairs.Length == 0)
			{
				return;
			}

			if ((itempairs.Length&1) == 1)
			{
				throw new ArgumentException("Number of parameters must be even", "itempairs");
			}

			for (int i=0; i<itempairs.Length; i+=2)
			{
				this[itempairs[i].ToString()] = itempairs[i+1];
			}
		}

		/// <summary>
		/// Event to allow calculating a virtual height
		/// </summary>
		public event MeasureItemEventHandler MeasureItem;

		/// <summary>
		/// Get the index within the parent list or subitem container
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
		/// Get effective text for calculations given various parameters
		/// </summary>
		public string Text
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				if (TextTagNames.Count == 0)
				{
					// Get all column texts
					foreach(object tag in m_tags.Values)
					{
						if (tag != null)
						{
							sb.Append(tag.ToString());
						}
					}
				}
				else
				{
					// Get specific column text
					foreach(string colname in TextTagNames)
					{
						object tag = Tag(colname);
						if (tag != null)
						{
							sb.Append(tag.ToString());
						}
					}
				}
				return sb.ToString().Trim();
			}
		}

		/// <summary>
		/// Returns the requested item variable virtual height
		/// </summary>
		/// <param name="e">Event parameters</param>
		/// <returns>Required height in pixels for draw area</returns>
		public int OnMeasureItem(MeasureItemEventArgs e)
		{
			if (MeasureItem != null)
			{
				return MeasureItem(ParentList, e);
			}

			// our default auto size height logic
			int height = 0;
			int width = e.Width;

			using(StringFormat fmt = new StringFormat())
			{
				if (e.Column == null)
				{
					// do the basic drawing for item without a column
					fmt.Alignment = StringAlignment.Near;
					fmt.LineAlignment = StringAlignment.Near;

					// Cached height is reused only when text and width are unchanged; the first
					// measure always runs because m_lastheight starts at -1.
					if (m_lasttext == Text && m_lastheight>0 && m_lastwidth == width)
					{
						return m_lastheight;
					}

					SizeF sz = e.Graphics.MeasureString(Text, Font, width, fmt);
					if (((int)sz.Height) > height)
					{
						height = (int)sz.Height;
					}

					m_lasttext = Text;
				}
				else
				{
					fmt.Alignment = e.Column.HAlign;
					fmt.LineAlignment = e.Column.VAlign;

					Image img = Images(e.Column.TagName);
					if (img != null)
					{
						height = img.Height;
						// The text gets the column width minus the image width and a 2-pixel gap,
						// matching the space OnDrawItem leaves beside the image.
						width -= (img.Width+2);
					}

					object tag = Tag(e.Column.TagName);
					if (tag != null && !String.IsNullOrEmpty(tag.ToString()))
					{
						string text = tag.ToString();
						if (m_lasttext == text && m_lastheight>0 && m_lastwidth == width)
						{
							return m_lastheight;
						}

						SizeF sz = e.Graphics.MeasureString(text, Font, width, fmt);
						if (((int)sz.Height) > height)
						{
							height = (int)sz.Height;
						}
						m_lasttext = text;
					}
				}
			}

			m_lastwidth = width;
			m_lastheight = height;

			return height;
		}

		/// <summary>
		/// Event to allow drawing a specialized item
		/// </summary>
		public event DrawItemEventHandler DrawItem;

		/// <summary>
		/// Called to draw item based on subclassed virtual or specialized event
		/// </summary>
		/// <param name="e">Event information</param>
		public void OnDrawItem(DrawItemEventArgs e)
		{
			if (DrawItem != null)
			{
				DrawItem(ParentList, e);
				return;
			}

			using(StringFormat sf = new StringFormat())
			{
				Rectangle rc = e.Bounds;
				if (e.Column == null)
				{
					e.Graphics.TextRenderingHint = ControlDrawingParameters.TextRenderingHint;
					GDIPlusHelpers.DrawText(e.Graphics, Text, rc, Padding.Empty, Font, ForeColor, StringAlignment.Near, StringAlignment.Near, 0);
				}
				else
				{
					// Column and image rectangles are recorded at draw time so later hit tests can
					// find which column or image was under a point.
					m_colbounds[e.Column.TagName] = rc;

					object tag = Tag(e.Column.TagName);
					Image img = Images(e.Column.TagName);

					if (img != null)
					{
						// align x is implicit
						Rectangle rcimg;
						int imgcol = img.Width + 2;
						int imgtop = rc.Top;

						switch(e.Column.VAlign)
						{
							case StringAlignment.Center:
								imgtop = rc.Top + ((rc.Height - img.Height)/2);
								break;
							case StringAlignment.Far:
								imgtop = rc.Bottom - img.Height;
								break;
						}

						// With no text and centred alignment the image is centred in the whole
						// cell.
						if ((tag == null || String.IsNullOrEmpty(tag.ToString())) && e.Column.HAlign == StringAlignment.Center)
						{
							rcimg = new Rectangle(rc.Left + ((rc.Width - img.Width)/2), imgtop, img.Width, img.Height);
							rc = new Rectangle(rc.Left, rc.Top, rc.Width-imgcol, rc.Height);
						}
						else
						{
							if (e.Column.HAlign == StringAlignment.Far)
							{
								rcimg = new Rectangle(rc.Right - img.Width, imgtop, img.Width, img.Height);
								rc = new Rectangle(rc.Left, rc.Top, rc.Width-imgcol, rc.Height);
							}
							else
							{
								rcimg = new Rectangle(rc.Left, imgtop, img.Width, img.Height);
								e.Graphics.DrawImageUnscaled(img, rc.Left, imgtop);
								rc = new Rectangle(rc.Left+imgcol, rc.Top, rc.Width-imgcol, rc.Height);
							}
						}
						e.Graphics.DrawImageUnscaled(img, rcimg.X, rcimg.Y);
						m_imagebounds[e.Column.TagName] = rcimg;
					}

					if (tag != null && !String.IsNullOrEmpty(tag.ToString()))
					{
						e.Graphics.TextRenderingHint = ControlDrawingParameters.TextRenderingHint;
						GDIPlusHelpers.DrawText(e.Graphics, tag.ToString(), rc, Padding.Empty, Font, GetItemColors(e.Column.TagName).ForeColor, e.Column.HAlign, e.Column.VAlign, 0);
					}
				}
			}
		}

		/// <summary>
		/// Used to access the global defaults used by each instance
		/// </summary>
		public static EntityColors GlobalDefaultColors
		{
			get
			{
				return s_defaultcolors;
			}
		}

		/// <summary>
		/// Get the item's default color entity
		/// </summary>
		public EntityColors DefaultColors
		{
			get
			{
				return m_defaultcolors;
			}
		}

		/// <summary>
		/// The item's default background color
		/// </summary>
		public Color BackColor
		{
			get
			{
				return m_defaultcolors.BackColor;
			}
			set
			{
				m_defaultcolors.BackColor = value;
			}
		}

		/// <summary>
		/// The item's default foreground color
		/// </summary>
		public Color ForeColor
		{
			get
			{
				return m_defaultcolors.ForeColor;
			}
			set
			{
				m_defaultcolors.ForeColor = value;
			}
		}

		/// <summary>
		/// The item's default border color color
		/// </summary>
		public Color BorderColor
		{
			get
			{
				return m_defaultcolors.BorderColor;
			}
			set
			{
				m_defaultcolors.BorderColor = value;
			}
		}

		/// <summary>
		/// Rectangle of item within visible control area
		/// </summary>
		public Rectangle Bounds
		{
			get
			{
				return m_bounds;
			}
			set
			{
				m_bounds = value;
			}
		}

		/// <summary>
		/// Get the expand/collapse button's virtual bounds
		/// </summary>
		public Rectangle ExpandButtonBounds
		{
			get
			{
				return m_expbtnbounds;
			}
			set
			{
				m_expbtnbounds = value;
			}
		}

		/// <summary>
		/// Method to add one or more tag names to the list of tag name names
		/// to be used to calculate the text for the item
		/// </summary>
		/// <param name="stagnames">List of tag names to include in Text calculations</param>
		/// <remarks>If any tag names are added to the internal tag names list
		/// then that tag name list is used instead of the list handled by the
		/// parent list or sub list container.</remarks>
		public void AddTextTag(params string[] stagnames)
		{
			if (m_texttagnames == null)
			{
				m_texttagnames = new List<string>();
			}

			foreach (string s in stagnames)
			{
				m_texttagnames.Add(s);
			}
		}

		/// <summary>
		/// Lazyily get the tag name list for the item
		/// </summary>
		private List<string> TextTagNames
		{
			get
			{
				if (m_texttagnames != null)
				{
					return m_texttagnames;
				}
				// An item without its own text tag list uses the list's, so ParentList must be set
				// before Text or Tag(name, value) reads this.
				return ParentList.m_texttagnames;
			}
		}

		/// <summary>
		/// Removes the current item from the parent list or container
		/// </summary>
		public void Remove()
		{
			if (ParentItem != null)
			{
				ParentItem.SubItems.Remove(this);
			}
		}

		/// <summary>
		/// Add a column entity
		/// </summary>
		/// <param name="alvc">List column entity</param>
		public void AddColumn(ALVColumn alvc)
		{
			if (m_columns == null)
			{
				m_columns = new List<ALVColumn>();
			}
			if (alvc != null)
			{
				m_columns.Add(alvc);
			}
		}

		/// <summary>
		/// Get the item's effective columns list
		/// </summary>
		internal List<ALVColumn> Columns
		{
			get
			{
				ALVItem advlvi = null;
				// The nearest ancestor that has its own columns wins; the item's own columns apply
				// only when no ancestor defines any, and may be null.
				for(advlvi = ParentItem; advlvi != null; advlvi = advlvi.ParentItem)
				{
					if (advlvi.m_columns != null)
					{
						break;
					}
				}
				if (advlvi == null || advlvi.m_columns == null)
				{
					return m_columns;
				}
				return advlvi.m_columns;
			}
		}

		/// <summary>
		/// Description of item's font between the item, the parent, or the system defaults (in that order)
		/// </summary>
		public Font Font
		{
			get
			{
				Font f = null;

				f = m_font;

				if (f == null && ParentList != null)
				{
					f = ParentList.Font;
				}

				if (f == null)
				{
					f = SystemFonts.DialogFont;
				}

				return f;
			}
			set
			{
				m_font = value;
			}
		}

		/// <summary>
		/// Index an item entity's tag
		/// </summary>
		/// <param name="sname">Tag name</param>
		public object this[string sname]
		{
			get
			{
				return Tag(sname);
			}
			set
			{
				Tag(sname, value);
			}
		}

		/// <summary>
		/// Get a tag from the item
		/// </summary>
		/// <param name="sname">Name of the tag to get</param>
		/// <returns>The value of the tag or null if not set</returns>
		/// <remarks>If the name starts with '$_' then the name, after the two underbar
		/// characters, will be returned as the value</remarks>
		public object Tag(string sname)
		{
			object obj;

			// Names starting with "$_" are literals: the rest of the name is returned as the value
			// and writes to such names are ignored.
			if (sname.StartsWith("$_"))
			{
				return sname.Substring(2);
			}
			if (!m_tags.TryGetValue(sname, out obj))
			{
				return null;
			}
			return obj;
		}

		/// <summary>
		/// Set a tag of the item
		/// </summary>
		/// <param name="sname">Name of tag to set</param>
		/// <param name="obj">Value of tag</param>
		public void Tag(string sname, object obj)
		{
			if (sname.StartsWith("$_"))
			{
				return;
			}

			m_tags[sname] = obj;

			// A change resorts the container and repaints only when the tag is shown, in a column
			// or in the text tags.
			if (ParentList != null)
			{
				if (Columns.Count > 0)
				{
					foreach(ALVColumn col in Columns)
					{
						if (col.TagName == sname)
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
					foreach(string name in TextTagNames)
					{
						if (name == sname)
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
		/// Get an item's tag image
		/// </summary>
		/// <param name="sname">Tag name</param>
		/// <returns>The image or null if not set</returns>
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
		/// Set an item's tag image
		/// </summary>
		/// <param name="sname">Tag name</param>
		/// <param name="img">The image for the tag</param>
		public void Images(string sname, Image img)
		{
			if (sname.StartsWith("$_"))
			{
				return;
			}

			m_images[sname] = img;

			if (ParentList != null)
			{
				if (Columns.Count > 0)
				{
					foreach(ALVColumn col in Columns)
					{
						if (col.TagName == sname)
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
		/// Get the object entity defining the tag's color...creates the entity if necessary
		/// </summary>
		/// <param name="sname">Tag name</param>
		/// <returns>The entity defining the color</returns>
		public EntityColors ItemColors(string sname)
		{
			EntityColors ec;

			if (!m_itemcolors.TryGetValue(sname, out ec))
			{
				// A missing per-tag colour entry is created as a copy of the item defaults, so
				// later changes to the defaults do not reach it.
				ec = new EntityColors(m_defaultcolors);
				m_itemcolors[sname] = ec;
			}

			return ec;
		}

		/// <summary>
		/// Separate from the public, this returns default colors
		/// if the specific instance wasn't found
		/// </summary>
		/// <param name="sname">Instance name</param>
		/// <returns>Tag's instance colors or item's defaults</returns>
		internal EntityColors GetItemColors(string sname)
		{
			EntityColors ec;
			if (!m_itemcolors.TryGetValue(sname, out ec))
			{
				ec = null;
			}

			if (ec != null)
			{
				return ec;
			}

			return m_defaultcolors;
		}

		/// <summary>
		/// Whether or not the item's background should stick...reinvoke the background color
		/// for each child after this item on top of that item's children (helps with indenting)
		/// </summary>
		public bool DrawSticky
		{
			get
			{
				return m_drawsticky;
			}
			set
			{
				m_drawsticky = value;
			}
		}

		/// <summary>
		/// Whether or not the item's show the expand/collapse button
		/// </summary>
		public bool ShowExpandButton
		{
			get
			{
				return m_showexpandbtn;
			}
			set
			{
				m_showexpandbtn = value;
			}
		}

		/// <summary>
		/// Whether or not to show the expand/collapse button even without
		/// sub items
		/// </summary>
		public bool ForceShowExpandButton
		{
			get
			{
				return m_forceshowexpandbtn;
			}
			set
			{
				m_forceshowexpandbtn = value;
			}
		}

		/// <summary>
		/// Whether or not a child's children will be shown
		/// </summary>
		public bool Expanded
		{
			get
			{
				return m_expanded;
			}
			set
			{
				m_expanded = value;
				if (ParentList != null)
				{
					ParentList.OnExpandedStatusChanged(new ALVItemChangedEventArgs(this));
				}
			}
		}

		/// <summary>
		/// Whether item should be shown at all
		/// </summary>
		public bool Visible
		{
			get
			{
				return m_visible;
			}
			set
			{
				m_visible = value;
			}
		}

		/// <summary>
		/// The number of columns to keep in the child display
		/// </summary>
		/// <remarks>
		/// If set to zero then the child increments by one column for each group
		/// and resetting to the first column when expanding truly independently
		/// of the parent.
		/// </remarks>
		public int ChildrenMaxColumns
		{
			get
			{
				return m_childmaxcols;
			}
			set
			{
				m_childmaxcols = value;
			}
		}

		/// <summary>
		/// Whether or not the item should indent its children
		/// </summary>
		public bool IndentChildren
		{
			get
			{
				return m_indentchildren;
			}
			set
			{
				m_indentchildren = value;
			}
		}

		/// <summary>
		/// Whether or not the item is selected
		/// </summary>
		public bool Selected
		{
			get
			{
				return m_selected;
			}
			set
			{
				// True makes this item the list's SelectedItem; false clears the selection when it
				// is this item. m_selected is set by the list.
				if (ParentList != null && (value || ParentList.SelectedItem == this))
				{
					ParentList.SelectedItem = value ? this : null;
				}
			}
		}

		/// <summary>
		/// Get the container of sub items
		/// </summary>
		public ALVItemContainer SubItems
		{
			get
			{
				if (m_subitems == null)
				{
					m_subitems = new ALVItemContainer(this);
				}
				return m_subitems;
			}
		}

		/// <summary>
		/// Get this item's item container or null if not contained for some reason
		/// </summary>
		public ALVItemContainer Container
		{
			get
			{
				return m_container;
			}
		}

		/// <summary>
		/// Get the list from up the parenting hierarchy containing the item
		/// </summary>
		public AdvancedListView ParentList
		{
			get
			{
				// The list is found by walking up the parents once and then cached.
				if (m_parentlist == null && m_parentitem != null)
				{
					m_parentlist = m_parentitem.ParentList;
				}
				return m_parentlist;
			}
		}

		/// <summary>
		/// Get the item containing this item if defined
		/// </summary>
		public ALVItem ParentItem
		{
			get
			{
				return m_parentitem;
			}
		}

		/// <summary>
		/// Determine if the item matches an item processing match
		/// </summary>
		/// <param name="rgx">Regular expression to match item</param>
		/// <param name="stagnames">Tags to match</param>
		/// <returns>Whether or not the item matches the match made by the regular expression</returns>
		public bool Match(System.Text.RegularExpressions.Regex rgx, params string[] stagnames)
		{
			object tag;

			// With no tag names given every stored tag is tested; the first matching value returns
			// true.
			if (stagnames.Length > 0)
			{
				foreach(string sname in stagnames)
				{
					tag = Tag(sname);
					if (tag != null && rgx.IsMatch(tag.ToString()))
					{
						return true;
					}
				}
			}
			else
			{
				foreach(object obj in m_tags.Values)
				{
					if (obj != null && rgx.IsMatch(obj.ToString()))
					{
						return true;
					}
					}
				}
			return false;
		}

		/// <summary>
		/// Determine if the item matches the tags defined in the tag item
		/// </summary>
		/// <param name="advlvi">Item tags to match</param>
		/// <returns>Result of match</returns>
		public bool Match(ALVItem advlvi)
		{
			if (advlvi == null)
			{
				return false;
			}

			// Every tag in the pattern item must be present here with the same runtime type and
			// equal by Equals, CompareTo and ToString; an empty pattern matches every item.
			foreach(KeyValuePair<string, object> kvp in advlvi.m_tags)
			{
				object tag = Tag(kvp.Key);
				if (tag == null || kvp.Value == null)
				{
					return false;
				}

				System.Type tagtype = tag.GetType();
				if (tagtype != kvp.Value.GetType())
				{
					return false;
				}

				if (tagtype.IsValueType)
				{
					if (!tag.Equals(kvp.Value))
					{
						return false;
					}
				}
				if (tag is IComparable)
				{
					if ((tag as IComparable).CompareTo(kvp.Value) != 0)
					{
						return false;
					}
				}
				if (tag.ToString() != kvp.Value.ToString())
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Gets or sets if this item can be sorted within its container.
		/// </summary>
		public bool SortEnabled
		{
			get
			{
				return _sortEnabled;
			}
			set
			{
				this._sortEnabled = value;
			}
		}

		/// <summary>
		/// Represents the method that will handle the DrawItem
		/// event of the ALVItem
		/// </summary>
		public delegate void DrawItemEventHandler(object sender, DrawItemEventArgs e);

		/// <summary>
		/// Represents the method that will handle the MeasureItem
		/// event of the ALVItem
		/// </summary>
		public delegate int MeasureItemEventHandler(object sender, MeasureItemEventArgs e);

		private static EntityColors s_defaultcolors = new EntityColors();
		private int m_lastwidth = -1;
		private int m_lastheight = -1;
		private string m_lasttext = string.Empty;
		private EntityColors m_defaultcolors = new EntityColors(s_defaultcolors);

		private Rectangle m_bounds = Rectangle.Empty;
		private Rectangle m_expbtnbounds = Rectangle.Empty;
		internal Dictionary<string, Rectangle> m_imagebounds = new Dictionary<string, Rectangle>();
		internal Dictionary<string, Rectangle> m_colbounds = new Dictionary<string, Rectangle>();

		private Dictionary<string, object> m_tags = new Dictionary<string,object>();
		private Dictionary<string, Image> m_images = new Dictionary<string, Image>();
		private Dictionary<string, EntityColors> m_itemcolors = new Dictionary<string,EntityColors>();
		private List<string> m_texttagnames;

		private List<ALVColumn> m_columns;
		private Font m_font;
		private bool m_drawsticky;
		private bool m_expanded = true;
		private bool m_showexpandbtn;
		private bool m_forceshowexpandbtn;
		private bool m_visible = true;
		private int m_childmaxcols = -1;
		private bool m_indentchildren = true;

		internal bool m_selected;
		internal ALVItemContainer m_subitems;
		internal ALVItemContainer m_container;
		internal AdvancedListView m_parentlist;
		internal ALVItem m_parentitem;
		private bool _sortEnabled = true;
	}

	/// <summary>
	/// Container for items
	/// </summary>
	public class ALVItemContainer : System.Collections.IEnumerable
	{
		/// <summary>
		/// Construct the item container associated with a parent item
		/// </summary>
		/// <param name="parentitem">The item containing this container</param>
		internal ALVItemContainer(ALVItem parentitem)
		{
			m_parentitem = parentitem;
		}
		/// <summary>
		/// Get the number of items in the container
		/// </summary>
		public int Count
		{
			get
			{
				if (m_items == null)
				{
					return 0;
				}
				return m_items.Count;
			}
		}

		/// <summary>
		/// Get by index a particular item
		/// </summary>
		/// <param name="idx">Index of item in list</param>
		public ALVItem this[int idx]
		{
			get
			{
				if (m_items == null)
				{
					throw new IndexOutOfRangeException();
				}

				return m_items[idx];
			}
		}

		/// <summary>
		/// Get the index of a particular item
		/// </summary>
		/// <param name="advlvi">Item to get index of</param>
		/// <returns>Index of given item</returns>
		public int IndexOf(ALVItem advlvi)
		{
			return m_items.IndexOf(advlvi);
		}

		/// <summary>
		/// Delegate to call for ProcessingAllItems
		/// </summary>
		/// <param name="advlvi">Item in process</param>
		/// <param name="state">Custom state information</param>
		public delegate void ItemCallbackHandler(ALVItem advlvi, object state);
		/// <summary>
		/// Process all items in this container recursively
		/// </summary>
		/// <param name="ich">Call given for each item</param>
		/// <param name="state">State information carried through to each callback as second parameter</param>
		public void ProcessAllItems(ItemCallbackHandler ich, object state)
		{
			ProcessAllItemsRecurse(this, ich, state);
		}

		private void ProcessAllItemsRecurse(ALVItemContainer items, ItemCallbackHandler ich, object state)
		{
			if (items == null || items.Count <= 0)
			{
				return;
			}

			foreach(ALVItem alvi in items)
			{
				// Children are visited before their parent, so the callback sees a post-order
				// walk.
				ProcessAllItemsRecurse(alvi.m_subitems, ich, state);
				ich(alvi, state);
			}
		}

		/// <summary>
		/// Search the list for items matching the provided criteria
		/// </summary>
		/// <param name="rgx">Regular expression matching to use to select items (Match uses ToString of the tag values)</param>
		/// <param name="brecurse">Whether or not to recurse into children too</param>
		/// <param name="stagnames">Optional list of tag names to restrict matching consideration to</param>
		/// <returns>First item matching the given criteria or null</returns>
		public ALVItem Search(System.Text.RegularExpressions.Regex rgx, bool brecurse, params string[] stagnames)
		{
			if (m_items == null)
			{
				return null;
			}

			foreach(ALVItem alvi in m_items)
			{
				if (alvi.Match(rgx, stagnames))
				{
					return alvi;
				}
				if (brecurse)
				{
					if (alvi.m_subitems != null)
					{
						ALVItem alviown;
						if ((alviown = alvi.SubItems.Search(rgx, brecurse, stagnames)) != null)
						{
							return alviown;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Search the list for items matching the provided criteria
		/// </summary>
		/// <param name="rgx">Regular expression matching to use to select items</param>
		/// <param name="brecurse">Whether or not to recurse into children too</param>
		/// <param name="imaximumitems">Maximum number of items to return or zero for all</param>
		/// <param name="stagnames">Optional list of tag names to restrict matching consideration to</param>
		/// <returns>List of items matching the given criteria</returns>
		public List<ALVItem> Search(System.Text.RegularExpressions.Regex rgx, bool brecurse, int imaximumitems, params string[] stagnames)
		{
			List<ALVItem> l = new List<ALVItem>();

			Search(rgx, brecurse, imaximumitems, ref l, stagnames);

			return l;
		}

		private void Search(System.Text.RegularExpressions.Regex rgx, bool brecurse, int imaximumitems, ref List<ALVItem> ll, params string[] stagnames)
		{
			if (m_items == null)
			{
				return;
			}

			// All direct items are matched before any children, so results are breadth-first per
			// level and stop once the maximum is reached; zero means no limit.
			foreach(ALVItem alvi in m_items)
			{
				if (alvi.Match(rgx, stagnames))
				{
					ll.Add(alvi);
					if (imaximumitems > 0 && ll.Count >= imaximumitems)
					{
						return;
					}
				}
			}
			if (brecurse)
			{
				foreach(ALVItem alvi in m_items)
				{
					if (alvi.m_subitems != null)
					{
						alvi.SubItems.Search(rgx, brecurse, imaximumitems, ref ll, stagnames);
						if (imaximumitems > 0 && ll.Count >= imaximumitems)
						{
							return;
						}
					}
				}
			}
			return;
		}

		/// <summary>
		/// Find an item matching the given criteria
		/// </summary>
		/// <param name="advlvisimilar">Item defining criteria</param>
		/// <param name="brecurse">Whether or not to recursively include subitems</param>
		/// <returns>First found item matching the criteria or null</returns>
		public ALVItem Find(ALVItem advlvisimilar, bool brecurse)
		{
			if (m_items == null)
			{
				return null;
			}

			foreach(ALVItem alvi in m_items)
			{
				if (alvi.Match(advlvisimilar))
				{
					return alvi;
				}
				if (brecurse)
				{
					if (alvi.m_subitems != null)
					{
						ALVItem alviown;
						if ((alviown = alvi.SubItems.Find(advlvisimilar, brecurse)) != null)
						{
							return alviown;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Get the container item to which this item list belongs
		/// </summary>
		public ALVItem ParentItem
		{
			get
			{
				return m_parentitem;
			}
		}

		/// <summary>
		/// Get the item list to which this item list is eventually related
		/// </summary>
		public AdvancedListView ParentList
		{
			get
			{
				if (m_parentitem != null)
				{
					return m_parentitem.ParentList;
				}
				return null;
			}
		}

		/// <summary>
		/// Get or set the name of the tag used for sorting
		/// </summary>
		public string SortTagName
		{
			get
			{
				return m_sorttagname;
			}
			set
			{
				if (m_sorttagname == value)
				{
					return;
				}
				m_sorttagname = value;
				if (m_bautosort)
				{
					Sort();
				}
			}
		}

		/// <summary>
		/// Get or set the sort order of the container, whether items are
		/// sorted in ascending order...defaults to ascending
		/// </summary>
		public bool SortAscending
		{
			get
			{
				return m_sortascending;
			}
			set
			{
				m_sortascending = value;
			}
		}

		/// <summary>
		/// Get or set whether or not the container sorts itself automatically
		/// when items are modified
		/// </summary>
		public bool AutoSort
		{
			get
			{
				return m_bautosort;
			}
			set
			{
				m_bautosort = value;
			}
		}

		/// <summary>
		/// Force the container to sort its items
		/// </summary>
		public void Sort()
		{
			if (m_items == null)
			{
				return;
			}

			if (String.IsNullOrEmpty(m_sorttagname))
			{
				return;
			}

			if (m_sortascending)
			{
				m_items.Sort(new Comparison<ALVItem>(SortCompareAscending));
			}
			else
			{
				m_items.Sort(new Comparison<ALVItem>(SortCompareDescending));
			}

			if (ParentList != null)
			{
				ParentList.Invalidate();
			}
		}

		/// <summary>
		/// Allow comparison using a delegate
		/// </summary>
		public event Comparison<ALVItem> CompareEvent;

		private int SortCompareDescending(ALVItem item1, ALVItem item2)
		{
			return (-SortCompareAscending(item1, item2));
		}

		private int SortCompareAscending(ALVItem item1, ALVItem item2)
		{
			if (CompareEvent != null)
			{
				// A non-zero result from CompareEvent decides the order; zero falls back to
				// comparing the sort tag values.
				int res = CompareEvent(item1, item2);
				if (res != 0)
				{
					return res;
				}
			}

			object o1 = item1[m_sorttagname];
			object o2 = item2[m_sorttagname];

			if (o1 == null && o2 == null)
			{
				return 0;
			}
			// Null values sort before any non-null value in ascending order.
			if (o1 == null)
			{
				return -1;
			}
			if (o2 == null)
			{
				return 1;
			}

			if (o1.GetType() == o2.GetType())
			{
				if (o1 is int)
				{
					return ((int)o1).CompareTo((int)o2);
				}
				if (o1 is IComparable)
				{
					return ((IComparable)o1).CompareTo(o2);
				}
			}
			// Values of differing or non-comparable types compare by their text, ignoring case.
			return String.Compare(o1.ToString(), o2.ToString(), true);
		}

		/// <summary>
		/// Insert an item into the container at the given index
		/// </summary>
		/// <param name="idx">Item index at which to insert</param>
		/// <param name="item">Item to insert</param>
		public void Insert(int idx, ALVItem item)
		{
			if (m_items == null)
			{
				m_items = new List<ALVItem>();
			}
			// Items take this container's parent item and lose selection, so an item moved here is
			// no longer tied to its old container.
			item.m_container = this;
			item.m_selected = false;
			item.m_parentitem = this.ParentItem;
			m_items.Insert(idx, item);
			if (m_bautosort)
			{
				Sort();
			}
			if (ParentList != null)
			{
				ParentList.Invalidate();
			}
		}

		/// <summary>
		/// Add an item to the end of the list
		/// </summary>
		/// <param name="item">Item to add</param>
		public void Add(ALVItem item)
		{
			if (m_items == null)
			{
				m_items = new List<ALVItem>();
			}
			item.m_container = this;
			item.m_selected = false;
			item.m_parentitem = this.ParentItem;
			m_items.Add(item);
			// Unlike Insert, an item with sorting disabled does not trigger a sort when added.
			if (m_bautosort && item.SortEnabled)
			{
				Sort();
			}
			if (ParentList != null)
			{
				ParentList.Invalidate();
			}
		}

		/// <summary>
		/// Clear the container's items
		/// </summary>
		public void Clear()
		{
			if (m_items == null)
			{
				return;
			}
			m_items.Clear();

			if (ParentList != null)
			{
				ParentList.Invalidate();
			}
		}

		/// <summary>
		/// Remove an item from the container
		/// </summary>
		/// <param name="item">Item to remove</param>
		public void Remove(ALVItem item)
		{
			if (m_items == null)
			{
				return;
			}
			m_items.Remove(item);
			if (m_bautosort)
			{
				Sort();
			}
			if (ParentList != null)
			{
				if (item.Selected)
				{
					ParentList.SelectedItem = null;
				}
				ParentList.Invalidate();
			}
		}

		/// <summary>
		/// Remove an item at the provided index
		/// </summary>
		/// <param name="idx">Index of item to remove</param>
		public void Remove(int idx)
		{
			if (m_items == null)
			{
				return;
			}
			ALVItem item = m_items[idx];
			m_items.RemoveAt(idx);
			if (m_bautosort)
			{
				Sort();
			}
			if (ParentList != null)
			{
				if (item.Selected)
				{
					ParentList.SelectedItem = null;
				}
				ParentList.Invalidate();
			}

		}

		/// <summary>
		/// Represents a container's enumerator
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			if (m_items == null)
			{
				// Enumerating creates the backing list, so an empty container yields nothing
				// rather than failing.
				m_items = new List<ALVItem>();
			}
			return m_items.GetEnumerator();
		}

		private List<ALVItem> m_items;

		internal ALVItem m_parentitem;
		internal AdvancedListView m_parentlist;

		private string m_sorttagname;
		private bool m_sortascending = true;
		private bool m_bautosort = true;
	}
}
