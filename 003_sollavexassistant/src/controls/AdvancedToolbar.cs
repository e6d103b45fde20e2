/*
 * Draws a row or column of image-and-text buttons itself, double buffered through a
 * GDIPlusBackBuffer, and tracks hover and press state from mouse events. AddButton registers each
 * button and runs CalculateBounds, which sizes buttons with CalculateSize and stores each
 * rectangle in the button's m_bounds, or Rectangle.Empty when the button does not fit. OnPaint
 * draws every button in its normal state into the back buffer and flips it to the screen. The
 * mouse handlers then redraw just the hovered or pushed button and flip again. A press captures
 * the mouse, and the release runs the click handler only if the pointer is still over the pressed
 * button.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;


namespace sollavex.assistant.controls
{
    /// <summary>
    /// A container that holds a list of buttons
    /// </summary>
    public class AdvancedToolBar : UserControl, System.Collections.IEnumerable
    {
        //buffer 
        private GDIPlusBackBuffer m_bb = new GDIPlusBackBuffer();

        //toolbar look
        private Color m_bordercolor = SystemColors.ControlDarkDark;
        /// <summary>
        /// Every button image is drawn scaled to this size, and it sets the minimum button size in
        /// CalculateSize.
        /// </summary>
        private Size m_imagesize = new Size(16, 16);
        /// <summary>
        /// Margin applied on each side of the image: with the defaults, an image-only button needs
        /// 1*2+16 = 18 pixels per side before the final +2.
        /// </summary>
        private Size m_buttonmargin = new Size(1, 1);

        //buttons
        private List<AdvancedToolBarButton> m_buttons = new List<AdvancedToolBarButton>(); //all the buttons added to container
        /// <summary>
        /// Only buttons with a non-empty Name when added are kept here; a later button with the
        /// same name replaces the earlier one for lookups.
        /// </summary>
        private Dictionary<string, AdvancedToolBarButton> m_namedbuttons = new Dictionary<string, AdvancedToolBarButton>(); //buttons with names

        //dirty flag
        private bool _isDirty = false;

        /// <summary>
        /// should parent re-discover buttons within control
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                _isDirty = value;
            }
        }

        //layout options
        private bool m_wrapbuttons = false;
        private bool m_vertical = false;
        private bool m_uniformwidth = false;
        /// <summary>
        /// Created anew for each tooltip shown, and disposed when the pointer leaves, when the next
        /// tooltip replaces it, or when the control is disposed.
        /// </summary>
        private ToolTip m_tooltip = null;

        //the hover and active buttons
        private AdvancedToolBarButton m_hoverbutton = null;
        /// <summary>
        /// The button under a mouse press; it stays non-null from OnMouseDown until OnMouseUp and
        /// switches drawing from hover to pushed.
        /// </summary>
        private AdvancedToolBarButton m_actionbutton = null;

        //constructor
        public AdvancedToolBar()
        {
            // With OnPaintBackground left empty, these styles make OnPaint the only place the
            // surface is drawn, so there is no separate erase pass.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary>
        /// Not implemented.Buttons border color
        /// </summary>
        [Category("Appearance")]
        public Color BorderColor
        {
            get { return m_bordercolor; }
            set { m_bordercolor = value; }
        }

        /// <summary>
        /// Image of the buttons will be scaled to this size
        /// </summary>
        [Description("Size of button images which will be scaled to this size.")]
        [Category("Appearance")]
        public Size ImageSize
        {
            get { return m_imagesize; }
            // Changing this or the layout options below does not recompute the layout; the new
            // value takes effect at the next CalculateBounds, run by a resize, by AddButton or by
            // changing a button's Text.
            set { m_imagesize = value; }
        }

        /// <summary>
        /// Wrap buttons if they are not able to fit in space available
        /// </summary>
        [Description("If buttons do not fit, wrap over to next line/column.")]
        [Category("Appearance")]
        public bool WrapButtons
        {
            get { return m_wrapbuttons; }
            set { m_wrapbuttons = value; }
        }

        /// <summary>
        /// Makes toolbar vertical instead of horizontal
        /// </summary>
        [Description("Vertical toolbar.")]
        [Category("Appearance")]
        public bool Vertical
        {
            get { return m_vertical; }
            set { m_vertical = value; }
        }

        /// <summary>
        /// Buttons are made uniform in width
        /// </summary>
        [Category("Appearance")]
        [Description("Width is uniform for horizontal mode.")]
        public bool UniformWidth
        {
            get { return m_uniformwidth; }
            set { m_uniformwidth = value; }
        }

        /// <summary>
        /// Diposes up back buffer
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_bb.Dispose();
                if (m_tooltip != null)
                {
                    m_tooltip.Dispose();
                    m_tooltip = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// gets the enumerator
        /// </summary>
        /// <returns></returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            // Enumerates in insertion order, which is also the order used for layout and hit
            // testing.
            return m_buttons.GetEnumerator();
        }

        /// <summary>
        /// gets the number of buttons added in container
        /// </summary>
        public int Count
        {
            get
            {
                return m_buttons.Count;
            }
        }

        /// <summary>
        /// gets the button by index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public AdvancedToolBarButton this[int index]
        {
            get
            {
                // An index outside 0..Count-1 throws from the underlying List.
                return m_buttons[index];
            }

        }
        /// <summary>
        /// Gets the button by name.
        /// Name is set by whether its object was initialized with an sname parameter or if the Name property was set
        /// </summary>
        /// <param name="sname"></param>
        /// <returns></returns>
        public AdvancedToolBarButton this[string sname]
        {
            get
            {
                // Throws KeyNotFoundException for a name that was never registered through
                // AddButton.
                return m_namedbuttons[sname];
            }
        }

        /// <summary>
        /// Calculates the least size the given button may fit within
        /// </summary>
        /// <param name="g"></param>
        /// <param name="btn"></param>
        /// <returns></returns>
        private Size CalculateSize(Graphics g, AdvancedToolBarButton btn)
        {

            // Start from the image plus margins; an image-only button with the defaults ends as
            // 18+2 = 20 by 20.
            int nwidth = m_buttonmargin.Width * 2 + m_imagesize.Width;
            int nheight = m_buttonmargin.Height * 2 + m_imagesize.Height;

            // Separators get a fixed 7-pixel thickness along the layout direction and the image
            // size plus 2 across it.
            if (btn.Separator)
            {
                if (m_vertical)
                    return new Size(m_imagesize.Width + 2, 7);
                else
                    return new Size(7, m_imagesize.Height + 2);
            }

            if (btn.Text != string.Empty)
            {
                using (StringFormat fmt = new StringFormat())
                {
                    fmt.Alignment = StringAlignment.Near;
                    fmt.LineAlignment = StringAlignment.Center;
                    fmt.FormatFlags = StringFormatFlags.NoWrap;

                    // The text is kept to one line and measured within the client width left after
                    // the image part and a 4-pixel pad.
                    SizeF fsize = g.MeasureString(btn.Text, Font, this.ClientRectangle.Width - nwidth - 4, fmt);

                    // Text 40 pixels wide adds 44, so the width becomes 18+44+2 = 64.
                    nwidth += ((int)fsize.Width + 4);

                    // Height grows only when the text plus 4 is taller than the image area.
                    if ((int)fsize.Height + 4 > nheight)
                        nheight = (int)fsize.Height + 4;
                }
            }
            return new Size(nwidth + 2, nheight + 2);
        }


        /// <summary>
        /// Draws the button
        /// </summary>
        /// <param name="g"></param>
        /// <param name="btn"></param>
        /// <param name="btnstat"></param>
        private void DrawButton(Graphics g, AdvancedToolBarButton btn, AdvancedToolBarButtonStates btnstat)
        {
            // Buttons that did not fit in CalculateBounds have empty bounds and are not drawn.
            if (btn.m_bounds == Rectangle.Empty)
                return;

            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

            Rectangle rr = btn.m_bounds;

            // Limits the clear and fills below to this button's rectangle on the shared
            // back-buffer Graphics.
            g.SetClip(rr);

            // When DWM.IsEnabled is true, the rectangle is cleared to transparent and fills use
            // Color.Empty; otherwise fills use BackColor.
            Color bgc = DWM.IsEnabled ? Color.Empty : this.BackColor;
            Color tc = OPTheme.C(OPThemeColors.ControlText);

            if (DWM.IsEnabled)
                g.Clear(Color.Transparent);

            // A separator draws nothing beyond the clear above.
            if (btn.Separator)
                return;

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            // State precedence: hover first, then pushed, then checked, then plain. Hover and
            // checked are inset by one pixel, while pushed fills the whole rectangle.
            if (btn.Enabled)
            {
                if (btnstat == AdvancedToolBarButtonStates.Hover)
                {
                    GDIPlusHelpers.DrawRoundedRectangle(g, rr, new Padding(1), 0, bgc, OPTheme.C(OPThemeColors.Hover), OPTheme.C(OPThemeColors.HoverBorder));
                    tc = OPTheme.C(OPThemeColors.HoverText);

                }
                else if (btnstat == AdvancedToolBarButtonStates.Pushed)
                {
                    GDIPlusHelpers.DrawRoundedRectangle(g, rr, Padding.Empty, 0, bgc, OPTheme.C(OPThemeColors.Highlight), OPTheme.C(OPThemeColors.HighlightBorder));
                    tc = OPTheme.C(OPThemeColors.HighlightText);
                }
                else if (btn.Checked)
                {
                    GDIPlusHelpers.DrawRoundedRectangle(g, rr, new Padding(1), 0, bgc, OPTheme.C(OPThemeColors.Highlight), OPTheme.C(OPThemeColors.HighlightBorder));
                    tc = OPTheme.C(OPThemeColors.HighlightText);
                }
                else
                {
                    GDIPlusHelpers.DrawFilledRectangle(g, rr, bgc);

                    tc = OPTheme.C(OPThemeColors.ControlText);
                }

            }
            else
            {
                // Disabled buttons get a plain fill; their text is dimmed further down.
                GDIPlusHelpers.DrawFilledRectangle(g, rr, bgc);
            }

            // With text, the image sits at the left margin; without text, it is centred. In a
            // 20-pixel-wide button with a 16-pixel image, the offset is (20-16)/2 = 2. Vertically
            // it is always centred.
            Rectangle ir = new Rectangle(
                        btn.Text != string.Empty ? rr.Left + m_buttonmargin.Width : rr.Left + (rr.Width - m_imagesize.Width) / 2,
                        rr.Top + (rr.Height - m_imagesize.Height) / 2,
                        m_imagesize.Width, m_imagesize.Height);

            Image img = btn.Image;
            // Disabled buttons use the grayscale variant prepared when the button's Image was set.
            if (!btn.Enabled)
                img = btn.m_disabledbuttonimg;

            // The image is drawn whether or not there is text; only its position changes.
            g.DrawImage(img, ir);

            if (!string.IsNullOrEmpty(btn.Text))
            {
                //Text
                Rectangle rt = new Rectangle(ir.Right + 2, rr.Top + m_buttonmargin.Height,
                    rr.Width - (ir.Width + 2) - m_buttonmargin.Width,
                    rr.Height - (m_buttonmargin.Height * 2));

                // Text starts 2 pixels right of the image and is drawn at alpha 128 when the
                // button is disabled.
                GDIPlusHelpers.DrawText(g, btn.Text, rt, Padding.Empty, this.Font,
                    btn.Enabled ? tc : Color.FromArgb(128, tc),
                    StringAlignment.Near, StringAlignment.Center, StringFormatFlags.NoWrap);

            }
        }

        /// <summary>
        /// sees if mouse is on a button and returns that button
        /// </summary>
        /// <returns></returns>
        private AdvancedToolBarButton HitTest()
        {
            // Reads the live cursor position rather than event data, so it also works when
            // OnMouseMove is called with null. The first matching button in list order wins.
            Point pcl = this.PointToClient(Cursor.Position);
            foreach (AdvancedToolBarButton btn in m_buttons)
            {
                if (btn.HitTest(pcl))
                    return btn;

            }
            return null;
        }

        /// <summary>
        /// Starts the action on the hovered button
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A press only counts over a hovered button. Capture keeps mouse messages coming if
            // the pointer is dragged off. Clearing m_hoverbutton makes the OnMouseMove call treat
            // the button as newly hovered and redraw it as pushed.
            if (m_hoverbutton != null)
            {
                m_actionbutton = m_hoverbutton;
                this.Capture = true;
                m_hoverbutton = null;
                OnMouseMove(null);
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Called on MouseUp events
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (m_actionbutton != null)
            {
                this.Capture = false;
                // The click fires only when the pointer was released over the same button that was
                // pressed.
                if (m_hoverbutton == m_actionbutton)
                {
                    //perform action
                    m_actionbutton.OnClickHandler();
                    // If the click handler disposed the control, stop before drawing through it.
                    if (this.IsDisposed)
                        //toolbar disposed
                        return;
                    
                    // The handler may have changed the layout. If the same button is still under
                    // the cursor, clearing m_hoverbutton lets the following OnMouseMove repaint it
                    // from pushed back to hover.
                    AdvancedToolBarButton nhoverbtn = HitTest(); //probably some new button might be at this location
                    if (nhoverbtn == m_hoverbutton)
                        m_hoverbutton = null;
                }
                else if (m_hoverbutton == null)
                {
                    //action was cancelled but mouse is back within the button orginally clicked
                    m_hoverbutton = m_actionbutton;
                }


                // With the press over, OnMouseMove repaints whatever is now under the pointer in
                // the hover state.
                m_actionbutton = null;
                OnMouseMove(null);
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Hover animation is done here
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Works out the button under the cursor, repaints the previously hovered one if it
            // changed, then paints the new one. Each repaint is flipped straight to the screen, so
            // no full Invalidate is needed.
            AdvancedToolBarButton hoverbtn = HitTest();
            Graphics g = null;

            //remove hover from old button
            if (hoverbtn == null || m_hoverbutton != hoverbtn)
            {

                // The old button goes back to normal. The exception is when it is the pressed
                // button and the pointer has left it: then it shows hover so the pending press
                // stays visible.
                if (m_hoverbutton != null)
                {
                    g = m_bb.Get(this.ClientRectangle.Size);
                    DrawButton(g, m_hoverbutton, m_hoverbutton == m_actionbutton ?
                        AdvancedToolBarButtonStates.Hover : AdvancedToolBarButtonStates.Normal);

                    m_hoverbutton = null;
                    using (Graphics bg = this.CreateGraphics())
                        m_bb.Flip(bg);
                }
            }

            //if we are hovering off the same buffer, dont bother painting again
            if (m_hoverbutton == hoverbtn)
                hoverbtn = null;

            //if not supposed to paint hover (action = selected not hover)
            if (m_actionbutton != null && hoverbtn != m_actionbutton)
                hoverbtn = null;

            //draw new button pressed or hovered
            if (hoverbtn != null)
            {
                // While a press is active, only the pressed button reaches here, and it is drawn
                // pushed; otherwise the new button is drawn hovered.
                g = m_bb.Get(this.ClientRectangle.Size);
                DrawButton(g, hoverbtn, m_actionbutton != null ? AdvancedToolBarButtonStates.Pushed : AdvancedToolBarButtonStates.Hover);

                using (Graphics bg = this.CreateGraphics())
                    m_bb.Flip(bg);

                //tool tip handling

                if (m_hoverbutton != hoverbtn)
                    if (!string.IsNullOrEmpty(hoverbtn.ToolTip))
                    {
                        // A tooltip appears only when the hover target changes and ToolTip, which
                        // falls back to Text, is non-empty. It shows 2 pixels right of and 32
                        // pixels below the cursor for 2000 ms.
                        if (m_tooltip != null)
                        {
                            m_tooltip.Dispose();
                            m_tooltip = null;
                        }
                        m_tooltip = new ToolTip();
                        Point pp = this.PointToClient(Cursor.Position);
                        pp.Offset(2, 32);
                        m_tooltip.Show(hoverbtn.ToolTip, this, pp, 2000);
                    }

                // Remembered so the next move over the same button skips repainting.
                m_hoverbutton = hoverbtn;

            }


            base.OnMouseMove(e);

        }

        /// <summary>
        /// Clears the hover
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(EventArgs e)
        {
            // Leaving the control puts the hovered button back to normal and removes any tooltip.
            if (m_hoverbutton != null)
            {
                Graphics g = m_bb.Get(this.ClientRectangle.Size);
                DrawButton(g, m_hoverbutton, AdvancedToolBarButtonStates.Normal);
                m_hoverbutton = null;
                using (Graphics bg = this.CreateGraphics())
                    m_bb.Flip(bg);
            }
            if (m_tooltip != null)
            {
                m_tooltip.Dispose();
                m_tooltip = null;
            }

            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Back is handled in OnPaint, so we stop here
        /// </summary>
        /// <param name="pevent"></param>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {

        }

        /// <summary>
        /// Paints the control and its buttons within
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The whole client area is rebuilt in the back buffer and then copied to the screen in
            // one flip.
            Graphics g = m_bb.Get(this.ClientRectangle.Size);
            Rectangle rr = this.ClientRectangle;

            if (DWM.IsEnabled)
            {
                g.SetClip(rr);
                g.Clear(Color.Transparent);
            }
            else
            {
                GDIPlusHelpers.DrawFilledRectangle(g, rr, this.BackColor);
            }

            foreach (AdvancedToolBarButton btn in m_buttons)
                DrawButton(g, btn, AdvancedToolBarButtonStates.Normal);

            // Forgetting the hover makes the OnMouseMove call below see the button under the
            // cursor as new and redraw its hover or pushed state over the normal drawing.
            m_hoverbutton = null;
            m_bb.Flip(e.Graphics);
            this.OnMouseMove(null);


            base.OnPaint(e);
        }

        /// <summary>
        /// Internal function calculates bounds of the added buttons
        /// </summary>
        internal void CalculateBounds()
        {

            // With no buttons, the method returns with no layout work.
            if (m_buttons.Count <= 0)
                return;

            Rectangle rr = this.ClientRectangle;

            bool bnextlinereq = false; //next line
            bool bnextbutton;

            // Layout starts 2 pixels in from the client area's top-left corner.
            int originleft = rr.Left + 2;
            int origintop = rr.Top + 2;

            int nleft = originleft;
            int ntop = origintop;

            Size sz = Size.Empty;


            int right;
            int bottom = 0;
            int overallheight = 0;
            int overallwidth = 0;
            int uniformwidth = 0;

            // The back-buffer Graphics is used here only to measure text.
            Graphics g = m_bb.Get(this.ClientRectangle.Size);
            //to achieve uniform widths or for vertical mode,
            //we must measure max width of all buttons
            if (m_vertical || m_uniformwidth)
            {
                foreach (AdvancedToolBarButton nbtn in m_buttons)
                {
                    sz = CalculateSize(g, nbtn);
                    if (sz.Width > uniformwidth)
                        uniformwidth = sz.Width;
                }
            }


            foreach (AdvancedToolBarButton btn in m_buttons)
            {
                // Once one button fails to fit, bnextlinereq stays true and every later button
                // gets empty bounds.
                if (!bnextlinereq)
                {
                    sz = CalculateSize(g, btn);
                    if (m_vertical || m_uniformwidth)
                        sz.Width = uniformwidth;

                    //Calculate overall size occupied by buttons
                    right = nleft + sz.Width;
                    // The furthest right and bottom edges reached so far give where a wrapped
                    // column or row starts.
                    if (right > overallwidth)
                        overallwidth = right;

                    bottom = ntop + sz.Height;
                    if (bottom > overallheight)
                        overallheight = bottom;

                    if (m_vertical)
                    {
                        bnextbutton = false;
                        // With a client height of 50 and 20-pixel buttons, buttons sit at tops 2
                        // and 22, and a third at 42 would end at 62. With wrapping on, it moves to
                        // top 2 of a new column at overallwidth (22). It wraps at most once; if it
                        // still overflows, layout stops.
                        while (ntop > rr.Height || ntop + sz.Height > rr.Height)
                        {
                            if (m_wrapbuttons && !bnextbutton)
                            {
                                ntop = origintop;
                                nleft = overallwidth;
                                bnextbutton = true;
                            }
                            else
                            {
                                bnextlinereq = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        bnextbutton = false;
                        // With a client width of 100 and 20-pixel buttons, four fit at lefts 2,
                        // 22, 42 and 62. A fifth at 82 would end at 102, so with wrapping on it
                        // starts a new row at left 2 and top overallheight.
                        while (nleft > rr.Width || nleft + sz.Width > rr.Width)
                        {
                            if (m_wrapbuttons && !bnextbutton)
                            {
                                nleft = originleft;
                                ntop = overallheight;
                                bnextbutton = true;
                            }
                            else
                            {
                                bnextlinereq = true;
                                break;
                            }
                        }
                    }
                }
                // Empty bounds hide the button from both DrawButton and HitTest.
                if (bnextlinereq)
                    btn.m_bounds = Rectangle.Empty;
                else
                {
                    // The next button goes directly below or beside this one; no gap is added
                    // between buttons.
                    btn.m_bounds = new Rectangle(nleft, ntop, sz.Width, sz.Height);
                    if (m_vertical)
                        ntop += sz.Height;
                    else
                        nleft += sz.Width;

                }
            }
        }

        /// <summary>
        /// Resize causes recalculate of buttons bounds
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            // Bounds depend on the client size, so they are recomputed before the repaint is
            // requested.
            CalculateBounds();
            this.Invalidate();
            base.OnResize(e);
        }


        /// <summary>
        /// Adds a button to the container
        /// </summary>
        /// <param name="btn"></param>
        public void AddButton(AdvancedToolBarButton btn)
        {
            // A button can belong to only one toolbar; adding it a second time, even to the same
            // toolbar, throws.
            if (btn.m_container != null)
                throw new Exception("Cannot re-assign toolbar button.");

            btn.m_container = this;

            m_buttons.Add(btn);

            if (!string.IsNullOrEmpty(btn.Name))
                m_namedbuttons[btn.Name] = btn;

            // Bounds are recomputed immediately, but no repaint is requested here; the new layout
            // appears on the next paint.
            CalculateBounds();
        }

    }

}
