/*
 * Owner-drawn, scrollable list control that shows a tree of ALVItem objects hung under a hidden
 * root item. OnPaint draws everything into a back buffer through OnPaintRecurse. That pass splits
 * the width into one or more side-by-side lanes, stacks each item in the shortest lane and nests
 * expanded children beneath their parent. While drawing, it records each item's Bounds,
 * expand-button bounds and per-column rectangles, and it totals the content height that
 * CheckForScroll uses to size the scrollbar. Mouse hit testing, selection and drag start all read
 * the rectangles stored by the most recent paint, so they are only meaningful after at least one
 * paint.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace sollavex.assistant.controls
{
	/// <summary>
	/// One cell of an item row: the tag whose value and image are drawn, its width and its
	/// alignment. HAlign defaults to StringAlignment.Near and VAlign to Center.
	/// </summary>
	public sealed class ALVColumn
	{
		private string m_tagname;
		private int m_widthpercent;
		private StringAlignment m_halign;
		private StringAlignment m_valign = StringAlignment.Center;

		public ALVColumn(string stagname, int iwidthpercent)
		{
			m_tagname = stagname;
			m_widthpercent = iwidthpercent;
		}

		public ALVColumn(string stagname, int iwidthpercent, StringAlignment halign)
		{
			m_tagname = stagname;
			m_widthpercent = iwidthpercent;
			m_halign = halign;
		}
		
		public ALVColumn(string stagname, int iwidthpercent, StringAlignment halign, StringAlignment valign)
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
		/// <summary>
		/// In OnPaintRecurse a negative value is a percentage of the row width, so -25 of a 400 px
		/// row gives 100 px. A positive value is used as pixels. The last column always takes
		/// whatever width remains.
		/// </summary>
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

	public class ALVItemChangedEventArgs
	{
		private ALVItem m_advlvi;

		public ALVItemChangedEventArgs(ALVItem advlvi)
		{
			m_advlvi = advlvi;
		}

		public ALVItem Item
		{
			get { return m_advlvi; }
		}
	}

	public sealed class AdvancedListView : UserControl, IEnumerable, IDragControl
	{
		public class HitTestItem
		{
			public ALVItem ItemHit;
			public string ColumnHit;
			public bool ImageHit;
			public bool ExpandButtonHit;
		}

		private sealed class ListViewScrollBar : VScrollBar
		{
			protected override void WndProc(ref Message m)
			{
				// note: used to get around the exception that appears
				// in our scrollbar's onpaint method in .Net, when the scrollbar
				// goes below its minimum range
				try
				{
					base.WndProc(ref m);
				}
				catch (ArgumentOutOfRangeException) { }
			}
		}

		public delegate void ALVSelectedItemChangedEventHandler(object sender, ALVItemChangedEventArgs e);
		public delegate void ALVExpandedStatusChangedEventHandler(object sender, ALVItemChangedEventArgs e);
		private Color m_bordercolor = Color.Black;
		private Color m_selcolor = Color.SkyBlue;
		private ListViewScrollBar m_scrollbar = new ListViewScrollBar();
		private const float AutoScrollSpeedOffset = .005f;
		/// <summary>
		/// Static, so every AdvancedListView instance shares one value. CheckAutoScroll sets it
		/// before any scroll it performs.
		/// </summary>
		private static int AutoScrollDirection = 1; // indicates which direction to auto scroll
		/// <summary>
		/// DateTime.FromBinary(0), which has Ticks of zero, serves as the "not started" marker for
		/// both timestamps.
		/// </summary>
		private DateTime scroll_tstamp = DateTime.FromBinary(0);
		private DateTime AutoScrollStartTimeStamp = DateTime.FromBinary(0);
		private float AutoScrollStep;
		private int AutoScrollMargin = 40;

		private ALVItem m_rootitem;
		private bool allowEditableCalls;
		private ALVItem m_selecteditem;

		/// <summary>
		/// List-level text tag names, which ALVItem.Text uses for any item that has no tag names of
		/// its own.
		/// </summary>
		internal List<string> m_texttagnames = new List<string>();
		public ALVItemContainer Items
		{
			// Top-level items live in the hidden root's container. Each item added there gets the
			// root as ParentItem, so its ParentList resolves to this control.
			get { return m_rootitem.SubItems; }
		}
		private int m_itemborderradius = 4;
		private bool m_itemborder = true;
		private int m_borderradius = 10;
		private bool m_border = true;
		private int m_mincols = 1;
		private int m_maxcols = 1;
		private int m_minmulcolwidth = 400;
		private bool m_showselection = true;
		private bool m_mulcolfitwidth;
		private int m_minitemheight = 10;
		private GDIPlusBackBuffer m_bb = new GDIPlusBackBuffer(PixelFormat.Format24bppRgb);
		private int m_totalheight;
		/// <summary>
		/// Caches measured column heights when WrapEnabled is false. The key is only the column's
		/// tag name, so the height first measured for a column is reused for every item and every
		/// paint.
		/// </summary>
		private Dictionary<string,int> colHeightDict = new Dictionary<string, int>();
		public ALVItem RootItem { get { return m_rootitem; } }

		public AdvancedListView()
		{
			// The root is invisible and expanded, so only its descendants are drawn, at indent
			// level zero. Setting m_parentlist lets every descendant find this control through its
			// parent chain.
			m_rootitem = new ALVItem();
			m_rootitem.m_parentlist = this;
			m_rootitem.Visible = false;
			m_rootitem.Expanded = true;
			m_rootitem.Selected = false;
			// Passing null creates the root's column list without adding a column. ALVItem.Columns
			// lookups therefore stop at this list when no nearer ancestor has one.
			m_rootitem.AddColumn(null);
			Controls.Add(m_scrollbar);
			m_scrollbar.Dock = DockStyle.Right;
			m_scrollbar.Minimum = 0;
			m_scrollbar.Maximum = 100;
			m_scrollbar.Enabled = false;
			m_scrollbar.Visible = false;
			AllowDrop = true;

			m_scrollbar.Scroll += new ScrollEventHandler(m_scrollbar_Scroll);
		}

		public bool AllowEditableCalls
		{
			get { return allowEditableCalls; }
			set { allowEditableCalls = value; }
		}
		/// <summary>
		/// The setter first clears every selected flag in the tree, then flags the new item. It
		/// raises SelectedItemChanged even when the value is null or unchanged. ALVItem.Selected
		/// routes through this setter.
		/// </summary>
		public ALVItem SelectedItem
		{
			get { return m_selecteditem; }
			set
			{
				DeselectAll();
				m_selecteditem = value;
				if (m_selecteditem != null)
				{
					m_selecteditem.m_selected = true;
				}
				if (HandlerSelectedItemChanged != null)
				{
					HandlerSelectedItemChanged(this, new ALVItemChangedEventArgs(m_selecteditem));
				}
			}
		}

		/// <summary>
		/// IDragControl entry points that forward drag events to this control's own OnDragOver and
		/// OnDragDrop.
		/// </summary>
		public void DoIDCDragOver(object sender, DragEventArgs drargs)
		{
			OnDragOver(drargs);
		}

		public void DoIDCDragDrop(object sender, DragEventArgs drargs)
		{
			OnDragDrop(drargs);
		}

		private bool m_benabledrag;
		public bool EnableDrag
		{
			get { return m_benabledrag; }
			set { m_benabledrag = value; }
		}

		public event ALVSelectedItemChangedEventHandler SelectedItemChanged
		{
			// Synchronized accessors lock on the instance while handlers are added or removed.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { HandlerSelectedItemChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { HandlerSelectedItemChanged -= value; }
		}

		public event ALVExpandedStatusChangedEventHandler ExpandedStatusChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { HandlerExpandedStatusChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { HandlerExpandedStatusChanged -= value; }
		}
		private ALVSelectedItemChangedEventHandler HandlerSelectedItemChanged;
		private ALVExpandedStatusChangedEventHandler HandlerExpandedStatusChanged;

		internal void OnExpandedStatusChanged(ALVItemChangedEventArgs e)
		{
			if (HandlerExpandedStatusChanged != null)
			{
				HandlerExpandedStatusChanged(this, e);
			}
		}

		public Color BorderColor { get { return m_bordercolor; } set { m_bordercolor = value; } }
		public Color SelectionColor { get { return m_selcolor; } set { m_selcolor = value; } }

		void m_scrollbar_Scroll(object sender, ScrollEventArgs e)
		{
			Invalidate();
		}

		/// <summary>
		/// The client area less the scrollbar's width when the scrollbar shows. It is used as the
		/// paint area and for the overflow test.
		/// </summary>
		private Rectangle ClientRect
		{
			get
			{
				Rectangle r = ClientRectangle;
				if (m_scrollbar.Visible)
					r.Width -= m_scrollbar.Width;
				return r;
			}
		}
		/// <summary>
		/// While true, this class's Invalidate does nothing. Tag or image changes made during
		/// measuring or drawing therefore do not queue another paint.
		/// </summary>
		private bool m_inpaint = false;

		public void ForcePaint()
		{
			using (Graphics gdest = Graphics.FromHwnd(Handle))
			{
				// Paints synchronously onto the window's Graphics. OnPaint ignores the clip
				// rectangle, so Rectangle.Empty is harmless here.
				OnPaint(new PaintEventArgs(gdest, Rectangle.Empty));
			}
		}

		/// <summary>
		/// Maps a clamped 0–100 percentage onto the scrollbar's range. With Maximum 200, 25% gives
		/// Value 50. Does nothing while the bar is hidden.
		/// </summary>
		public void SetScrollPosition(float fpercent)
		{
			if (!m_scrollbar.Visible)
				return;
			if (fpercent > 100.0f)
				fpercent = 100.0f;
			if (fpercent < 0.0f)
				fpercent = 0.0f;
			m_scrollbar.Value = (int)(m_scrollbar.Maximum * (fpercent / 100.0f));
		}
		public float GetScrollPosition()
		{
			if (!m_scrollbar.Visible)
				return 0.0f;
			// Inverse of SetScrollPosition: Value 50 of Maximum 200 returns 25.
			return (100.0f * m_scrollbar.Value) / m_scrollbar.Maximum;
		}

		/// <summary>
		/// Runs after each paint with the freshly summed content height. With content 700 and a
		/// client height of 500, Maximum becomes 216. Showing or hiding the bar changes
		/// ClientRect's width, so it invalidates to repaint with the new layout. Value is pulled
		/// back when the content shrinks.
		/// </summary>
		private void CheckForScroll()
		{
			if (m_totalheight > ClientRect.Height)
			{
				int max = m_totalheight - ClientRect.Height + 16;
				m_scrollbar.Minimum = 0;
				m_scrollbar.Maximum = max;
				m_scrollbar.SmallChange = 0x0A;
				if (m_scrollbar.Value > max)
					m_scrollbar.Value = max;
				if (!m_scrollbar.Visible)
				{
					m_scrollbar.Enabled = true;
					m_scrollbar.Visible = true;
					Invalidate();
				}
			}
			else if (m_scrollbar.Visible)
			{
				m_scrollbar.Enabled = false;
				m_scrollbar.Visible = false;
				Invalidate();
			}
		}

		/// <summary>
		/// Checks to see if the AdvancedListView needs to autoscroll.  
		/// </summary>
		/// <param name="e"></param>
		public void CheckAutoScroll(DragEventArgs e)
		{
			Point pt = PointToClient(new Point(e.X, e.Y));
			float lastScrollStep = AutoScrollStep;
			int Y_UP;
			int Y_DOWN;

			// Distances are measured from the client edges to the client-space point. The
			// bottom zone is the last 40 px. The top zone runs from 20
			// px above the top edge to 20 px inside it.
			Y_DOWN = ClientRectangle.Bottom - pt.Y;
			Y_UP = pt.Y - ClientRectangle.Top;

			// In either zone the step is one SmallChange expressed as a percentage of Maximum.
			// SmallChange 10 against Maximum 216 gives about 4.63%.
			if (Y_DOWN > 0 && Y_DOWN < AutoScrollMargin)
			{
				if (AutoScrollStartTimeStamp == DateTime.FromBinary(0))
				{
					AutoScrollStartTimeStamp = DateTime.Now;
				}
				AutoScrollDirection = 1;
				AutoScrollStep = (m_scrollbar.SmallChange / (float)m_scrollbar.Maximum) * 100;
			}
			else if (Y_UP > -20 && Y_UP < AutoScrollMargin - 20)
			{
				if (AutoScrollStartTimeStamp == DateTime.FromBinary(0))
				{
					AutoScrollStartTimeStamp = DateTime.Now;
				}
				AutoScrollDirection = -1;
				AutoScrollStep = (m_scrollbar.SmallChange / (float)m_scrollbar.Maximum) * 100;
			}
			else
			{
				AutoScrollStep = 0.0f;
				AutoScrollStartTimeStamp = DateTime.FromBinary(0);
			}
			if (AutoScrollStep == 0.0f)
			{
				scroll_tstamp = DateTime.FromBinary(0);
			}
			// Entering a zone, or any other step change, restarts the delay. The first scroll then
			// needs more than 0.5 s of further drag events.
			if (AutoScrollStep != lastScrollStep)
			{
				scroll_tstamp = DateTime.Now;
			}
			if (scroll_tstamp.Ticks != 0)
			{
				TimeSpan diff = DateTime.Now - scroll_tstamp;
				TimeSpan diff2 = DateTime.Now - AutoScrollStartTimeStamp;
				if (diff.TotalSeconds > 0.5)
				{
					// The speed grows the longer the pointer stays in a zone. After 4 s the offset
					// adds 0.02 percentage points per step.
					float fOffset = ((float)diff2.TotalSeconds * AutoScrollSpeedOffset);
					SetScrollPosition(GetScrollPosition() + (AutoScrollStep + fOffset) * AutoScrollDirection);
					// Backdating by 490 ms means the next drag event more than 10 ms later scrolls
					// again, so scrolling repeats for as long as drag events keep arriving.
					scroll_tstamp =	DateTime.Now.AddMilliseconds(-490);
					Invalidate();
				}
			}
		}

		/// <summary>
		/// OnPaint clears and fills the whole client area from the back buffer, so the default
		/// background erase is skipped.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		public void AddTextTag(params string[] stagnames)
		{
			foreach (string s in stagnames)
				m_texttagnames.Add(s);
		}
		public int ItemBorderRadius { get { return m_itemborderradius; } set { m_itemborderradius = value; } }
		public bool ItemBorder { get { return m_itemborder; } set { m_itemborder = value; } }
		public int BorderRadius { get { return m_borderradius; } set { m_borderradius = value; } }
		public bool Border { get { return m_border; } set { m_border = value; } }
		/// <summary>
		/// The limits must keep 1 ≤ MinColumns ≤ MaxColumns ≤ 100. From the defaults of 1 and 1,
		/// MaxColumns must be raised before MinColumns, or the setter throws.
		/// </summary>
		public int MinColumns { get { return m_mincols; } set { if (value < 1 || value > m_maxcols)throw new IndexOutOfRangeException(); m_mincols = value; } }
		public int MaxColumns { get { return m_maxcols; } set { if (value < m_mincols || value > 100) throw new IndexOutOfRangeException(); m_maxcols = value; } }
		public int MinMultiColumnWidth { get { return m_minmulcolwidth; } set { m_minmulcolwidth = value; } }
		public bool MultiColumnFitToWidth { get { return m_mulcolfitwidth; } set { m_mulcolfitwidth = value; } }
		public bool ShowSelection { get { return m_showselection; } set { m_showselection = value; } }
		public int MinItemHeight { get { return m_minitemheight; } set { m_minitemheight = value; } }
		public int TotalHeight { get { return m_totalheight; } }

		private bool _wrapEnabled;
		public bool WrapEnabled { get { return _wrapEnabled; } set { _wrapEnabled = value; } }


		/// <summary>
		/// Draws a square of side idiameter filled with BackColor and outlined in ForeColor. The
		/// minus stroke spans a rectangle inset by 3 px, and a vertical stroke is added when the
		/// item is collapsed, making a plus. Returns the outer square, which callers store as
		/// ExpandButtonBounds for hit testing.
		/// </summary>
		public Rectangle DrawExpansionButton(int x, int y, int idiameter, EntityColors ec, Graphics g, bool bexpanded)
		{
			Rectangle r = new Rectangle(x, y, idiameter, idiameter);
			g.SmoothingMode = ControlDrawingParameters.SmoothingMode;
			g.InterpolationMode = ControlDrawingParameters.InterpolationMode;
			using (Brush br = new SolidBrush(ec.BackColor))
			{
				g.FillRectangle(br, r);
			}
			using (Pen p = new Pen(ec.ForeColor))
			{
				g.DrawRectangle(p, r);
				r.Inflate(-3, -3);
				float fOffset = (r.Width / 2.0f);
				float fOffsetY = (r.Height / 2.0f);
				g.DrawLine(p, (r.Left), r.Top + fOffsetY, (r.Right), r.Top + fOffsetY);
				if (!bexpanded)
					g.DrawLine(p, r.Left + fOffset, (r.Top), r.Left + fOffset, (r.Bottom));
				r.Inflate(3, 3);
			}
			return r;
		}
		/// <summary>
		/// Lays out and draws one container level. y is the running top edge, already shifted by
		/// the scroll offset. totalht accumulates the unscrolled content height for the scrollbar.
		/// </summary>
		private void OnPaintRecurse(ALVItemContainer items, Graphics g, int indent, ref int y, ref int totalht, Rectangle clientrect)
		{
			if (items == null || items.Count <= 0)
				return;
			int ivisiblecount = 0;
			foreach (ALVItem ai in items)
				if (ai.Visible)
					ivisiblecount++;
			// Forcing at least one keeps the lane count above zero, and with it the icolwidth
			// division valid, even when every item is hidden.
			if (ivisiblecount <= 0)
				ivisiblecount = 1;
			int columns = 0;
			{
				// Lane count example: width 1000 with MinMultiColumnWidth 400 gives 2. That is
				// then clamped to Min/MaxColumns, to the number of visible items and to the
				// parent's ChildrenMaxColumns.
				int ievalcols = clientrect.Width / m_minmulcolwidth;
				if (ievalcols < m_mincols)
					ievalcols = m_mincols;
				if (ievalcols > m_maxcols)
					ievalcols = m_maxcols;
				if (ievalcols > ivisiblecount)
					ievalcols = ivisiblecount;
				if (items.ParentItem != null && items.ParentItem.ChildrenMaxColumns > 0 && ievalcols > items.ParentItem.ChildrenMaxColumns)
					ievalcols = items.ParentItem.ChildrenMaxColumns;
				int icolwidth = clientrect.Width / ievalcols;
				// Each lane tracks its own next top edge (heights) and accumulated content height
				// (rowheights). Both start from the caller's values.
				int[] rowheights = new int[ievalcols];
				int[] heights = new int[ievalcols];
				for (int i = 0; i < ievalcols; ++i)
				{
					rowheights[i] = totalht; // start with the height we got -- make us at least as tall as the parent(s)
					heights[i] = y;
				}
				Padding padding = new Padding(0, 1, 0, 1);
				foreach (ALVItem ai in items)
				{
					List<ALVColumn> cols = ai.Columns;
					Rectangle rClip = new Rectangle(clientrect.Left + (columns * icolwidth), clientrect.Top, icolwidth, clientrect.Height);
					// With several lanes there is a 4 px gutter at inner edges. The first lane
					// loses 4 px on the right, middle lanes lose 4 px on each side, and the last
					// lane is shifted 4 px right.
					if (ievalcols > 1)
					{
						if (columns == 0)
							rClip.Width -= 4;
						else if (columns == ievalcols - 1)
							rClip.X += 4;
						else
						{
							rClip.X += 4;
							rClip.Width -= 8;
						}
					}
					if (ai.Visible)
					{
						// A sticky item is pulled up over its parent's bottom edge: by 4 px when
						// the parent is visible and borders are on, otherwise by 2 px.
						if (ai.DrawSticky && ai.ParentItem != null && ai.ParentItem.Visible)
						{
							int iOffset = items.ParentItem.Visible && m_itemborder ? 4 : 2;
							heights[columns] -= iOffset;
							rowheights[columns] -= iOffset;
						}

						// Each nesting level indents 16 px when the parent indents children. In
						// the last lane the right edge also loses 2 px per level, so at indent 2
						// the row starts 32 px in and is 36 px narrower.
						int offsetIndent = items.ParentItem.IndentChildren ? indent * 16 : 0;
						int x = rClip.X + offsetIndent;
						int width = rClip.Width - offsetIndent;
						
						if (columns == ievalcols - 1)
							width -= items.ParentItem.IndentChildren ? indent * 2 : 0;
						int minheight = 0;
						if (cols == null || cols.Count == 0)
						{
							minheight = ai.OnMeasureItem(new MeasureItemEventArgs(ai, g, width, null));
							if (minheight < MinItemHeight)
								minheight = MinItemHeight;
						}
						else
						{
							int cx = x;

							foreach (ALVColumn col in cols)
							{
								// The width used for measuring only. With item borders on it
								// shrinks by twice the border radius (8 px for radius 4), matching
								// the inset the text gets when drawn.
								int colwidth = col.WidthPercent < 0 ? (width * -col.WidthPercent) / 100 : col.WidthPercent;
								if (col == cols[cols.Count - 1]) colwidth = (x + width) - cx;
								if (m_itemborder)
									colwidth -= (m_itemborderradius <= 0 ? 1 : m_itemborderradius) * 2;

								int colht = 0;

								var colkey = col.TagName;

								if(_wrapEnabled)
                                {
									colht = ai.OnMeasureItem(new MeasureItemEventArgs(ai, g, colwidth, col));
								}
								else if (!colHeightDict.ContainsKey(colkey))
                                {
									colht = ai.OnMeasureItem(new MeasureItemEventArgs(ai, g, colwidth, col));
									colHeightDict[colkey] = colht;
                                }
								else
								{
									colht = colHeightDict[colkey];
								}

								if (colht < MinItemHeight)
									colht = MinItemHeight;
								if (colht > minheight)
									minheight = colht;

								cx += colwidth;
							}
						}
						// The border adds 4 px to the row height.
						if (m_itemborder)
							minheight += 4;

						Rectangle rImg = new Rectangle(x, heights[columns], width, minheight);
						rowheights[columns] += rImg.Height;

						if ((ai.ShowExpandButton && ai.SubItems.Count > 0) || ai.ForceShowExpandButton)
						{
							// The button is only drawn when rows are at least 10 px tall, which is
							// its size. It is centred vertically, so a row height of 24 gives an
							// offset of 6. The row content then shifts 12 px right.
							if (MinItemHeight >= 0x0A)
							{
								g.SetClip(rImg);
								ai.ExpandButtonBounds = DrawExpansionButton(rImg.X, rImg.Y + (minheight - 11) / 2, 10, ai.DefaultColors, g, ai.Expanded);
								rImg.X += 12;
								rImg.Width -= 12;
								x += 12;
								width -= 12;
							}
						}

						// Bounds are stored even for rows outside the view. rClip spans the full
						// visible height, so the intersection test skips drawing only for rows
						// scrolled out of view.
						ai.Bounds = rImg;
						if (rClip.IntersectsWith(rImg))
						{
							if (m_itemborder)
							{
								g.SmoothingMode = ControlDrawingParameters.SmoothingMode;
								GDIPlusHelpers.DrawRoundedRectangle(g
									, rImg
									, padding
									, m_itemborderradius * 2
									, Color.Transparent
									, ai.BackColor
									, ai.BorderColor
								);
							}

							if (cols == null || cols.Count == 0)
							{
								Rectangle rCol = rImg;
								if (m_itemborder)
									rCol.Inflate(-(m_itemborderradius <= 0 ? 1 : m_itemborderradius), -1);
								g.SetClip(rCol);
								ai.OnDrawItem(new DrawItemEventArgs(ai, g, rCol, null));
							}
							else
							{
								foreach (ALVColumn col in cols)
								{
									int colwidth = col.WidthPercent < 0 ? (width * -col.WidthPercent) / 100 : col.WidthPercent;
									// Drawing widths repeat the measuring formula without the
									// border reduction. The last column reaches rImg.Right, and
									// every column after the first starts 1 px to the left so
									// neighbouring cells overlap.
									if (col == cols[cols.Count - 1]) colwidth = rImg.Right - x;
									Rectangle rCol = new Rectangle(x, heights[columns], colwidth, minheight);
									if (!(col == cols[0]))
									{
										rCol.X -= 1;
										rCol.Width += 1;
									}
									x += colwidth;
									ai.Tag(col.TagName);
									if (m_itemborder)
										rCol.Inflate(-(m_itemborderradius <= 0 ? 1 : m_itemborderradius), -2);
									g.SetClip(rCol);
									ai.OnDrawItem(new DrawItemEventArgs(ai, g, rCol, col));
								}
							}
							if (ai.Selected && ShowSelection)
							{
								// Selection is a translucent overlay, alpha 100 of SelectionColor,
								// drawn over the finished row.
								Color clr = Color.FromArgb(100, SelectionColor);
								g.SmoothingMode = ControlDrawingParameters.SmoothingMode;
								GDIPlusHelpers.DrawFilledRectangle(g, rImg, clr);
							}
						}
						heights[columns] += minheight;
					}
					// Children are laid out in the parent's lane, starting at its current bottom.
					// The recursion also runs for invisible expanded items, such as the root,
					// without increasing the indent.
					if (ai.Expanded)
					{
						int inewindent = (ai.Visible && ai.IndentChildren) ? indent + 1 : indent;
						OnPaintRecurse(ai.m_subitems, g, inewindent, ref heights[columns], ref rowheights[columns], rClip);
					}
					if (ai.Visible)
					{
						// next column
						int mh = int.MaxValue;
						// The next item goes into the lane with the smallest top edge, choosing
						// the first on a tie. With heights [120, 90] it goes into lane 1.
						for (int i = 0; i < ievalcols; ++i)
						{
							if (heights[i] < mh)
							{
								columns = i;
								mh = heights[i];
							}
						}
					}
				}
				// Passes the deepest lane bottom and the largest content height back up to the
				// caller.
				for (int i = 0; i < ievalcols; ++i)
				{
					if (heights[i] > y)
						y = heights[i];
					if (rowheights[i] > totalht)
						totalht = rowheights[i];
				}

			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			m_inpaint = true;
			// Everything is drawn into a back buffer the size of the client area, then flipped to
			// the screen in one step. m_totalheight is rebuilt from zero on every paint.
			Graphics g = m_bb.Get(ClientRectangle.Size);
			int ypos = m_scrollbar.Visible ? -m_scrollbar.Value : 0;
			Rectangle cr = ClientRect;
			g.SetClip(cr);
			g.Clear(BackColor);
			ALVItemContainer items = Items;
			m_totalheight = 0;
			OnPaintRecurse(items, g, 0, ref ypos, ref m_totalheight, cr);
			m_bb.Flip(e.Graphics);

			// Cleared before CheckForScroll so the invalidations it issues are not suppressed.
			m_inpaint = false;
			CheckForScroll();
		}

		/// <summary>
		/// Hides the inherited parameterless Invalidate. Calls made through this type, including
		/// those from ALVItem and ALVItemContainer, are dropped while OnPaint runs.
		/// </summary>
		public void Invalidate()
		{
			if (!m_inpaint)
				base.Invalidate();
		}


		protected override void OnResize(EventArgs e)
        {
            Invalidate();
            base.OnResize(e);
        }

		/// <summary>
		/// Takes screen coordinates and converts them to client coordinates. ItemHitLocal expects
		/// client coordinates directly.
		/// </summary>
		public ALVItem ItemHitExternal(int X, int Y)
		{
			var point = PointToClient(new Point(X, Y));
			var item = HitTest(Items, point.X, point.Y);
			return item == null ? null : item.ItemHit;
		}
		public ALVItem ItemHitLocal(int X, int Y)
		{
			HitTestItem item = HitTest(Items, X, Y);
			return item == null ? null : item.ItemHit;
		}
		/// <summary>
		/// Tests against the rectangles recorded during the last paint. Expanded items' children
		/// are tested before the item itself, so the most nested hit wins. If several stored column
		/// rectangles contain the point, the last one enumerated sets ColumnHit.
		/// </summary>
		private HitTestItem HitTest(ALVItemContainer items, int X, int Y)
		{
			if (items == null || items.Count <= 0)
				return null;
			HitTestItem hit = null;

			bool exphit = false;
			foreach (ALVItem ai in items)
			{
				if (ai.Expanded)
				{
					hit = HitTest(ai.m_subitems, X, Y);
					if (hit != null)
						return hit;
				}
				if (ai.Visible)
				{
					Rectangle r = ai.ExpandButtonBounds;
					if (!exphit)
						exphit = r.Contains(X, Y);
					if (!exphit && ai.Bounds.Contains(X, Y) == false)
						continue;

					HitTestItem h2 = new HitTestItem();
					h2.ItemHit = ai;
					h2.ExpandButtonHit = exphit;
					if (!exphit)
					{
						foreach (KeyValuePair<string, Rectangle> p in ai.m_colbounds)
						{
							Rectangle rcol = p.Value;
							if (rcol.Contains(X, Y))
							{
								h2.ColumnHit = p.Key;
								if (ai.m_imagebounds.ContainsKey(p.Key))
								{
									if (ai.m_imagebounds[p.Key].Contains(X, Y))
										h2.ImageHit = true;
								}
							}
						}
					}

					return h2;
				}
			}
			return null;
		}

		/// <summary>
		/// Clears every selected flag in the tree and the stored selection without raising
		/// SelectedItemChanged.
		/// </summary>
		public void DeselectAll()
		{
			DeselectAll(Items);
			Invalidate();
		}
		private void DeselectAll(ALVItemContainer items)
		{
			if (items == null)
				return;
			foreach (ALVItem ai in items)
			{
				ai.m_selected = false;
				DeselectAll(ai.m_subitems);
			}
			m_selecteditem = null;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			HitTestItem hi = HitTest(Items, e.X, e.Y);
			if (hi == null)
				m_drag_advlvi = null;
			else
			{
				m_drag_advlvi = hi.ItemHit;

				// A click on the expand button toggles the item, which raises
				// ExpandedStatusChanged through the item's setter. Any other hit selects the item.
				// A click on empty space leaves the selection unchanged.
				if (hi.ExpandButtonHit)
				{
					hi.ItemHit.Expanded = !hi.ItemHit.Expanded;
					Invalidate();
				}
				else
				{
					SelectedItem = hi.ItemHit;
				}
			}

			if (m_benabledrag)
			{
				if (m_drag_advlvi != null)
				{
					Size dragSize = SystemInformation.DragSize;

					// Create a rectangle using the DragSize, with the mouse position being
					// at the center of the rectangle.
					m_drag_boxfrommousedown = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
				}
				else
				{
					// Reset the rectangle if the mouse is not over an item in the ListBox.
					m_drag_boxfrommousedown = Rectangle.Empty;
				}
			}
			base.OnMouseDown(e);
		}
		private ALVItem m_drag_advlvi;
		private Rectangle m_drag_boxfrommousedown;
		private Point m_drag_screenoffset;

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (m_benabledrag)
			{
				if (((e.Button & MouseButtons.Left) == MouseButtons.Left))
				{
					// If the mouse moves outside the rectangle, start the drag.
					if (m_drag_boxfrommousedown != Rectangle.Empty && !m_drag_boxfrommousedown.Contains(e.X, e.Y))
					{
						m_drag_screenoffset = SystemInformation.WorkingArea.Location;
						// The dragged data is the ALVItem itself, offered only for a Move.
						DoDragDrop(m_drag_advlvi, DragDropEffects.Move);
					}
				}
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if (m_scrollbar.Visible)
			{
				// A standard wheel notch has a delta of 120, which moves the view 30 px. The new
				// value is clamped to the scrollbar's range.
				int val = m_scrollbar.Value - (e.Delta / 4);
				if (val < m_scrollbar.Minimum)
					val = m_scrollbar.Minimum;
				if (val > m_scrollbar.Maximum)
					val = m_scrollbar.Maximum;
				m_scrollbar.Value = val;
				Invalidate();
			}
			base.OnMouseWheel(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Reset the drag rectangle when the mouse button is raised.
			if (m_benabledrag)
			{
				m_drag_boxfrommousedown = Rectangle.Empty;
			}
			base.OnMouseUp(e);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				HitTestItem hto = HitTest(Items, e.X, e.Y);
				if (hto != null)
				{
					DeselectAll(Items);
					// Selected = true goes through the SelectedItem setter, which deselects all,
					// stores this item and raises SelectedItemChanged.
					hto.ItemHit.Selected = true;
					m_selecteditem = hto.ItemHit;
				}
			}
			base.OnMouseDoubleClick(e);
		}

		/// <summary>
		/// Enumerates only the top-level items, not their descendants.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return Items.GetEnumerator();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_bb.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
