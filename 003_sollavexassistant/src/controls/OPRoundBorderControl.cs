/*
 * Paints themed panel backgrounds whose colors and rounding come from OPTheme.C and OPTheme.M
 * values for keys built from a panel level, such as L1RoundPanelBack. OPRoundBorderControlHelper
 * is owned by a control that calls DoPaint from its paint handler and DoResize from its resize
 * handler. DoPaint draws a rounded rectangle, an optional title and an optional expand or collapse
 * box, and remembers the title's measured region so DoResize can invalidate only the edges and
 * title areas that change. OPThemePanel attaches a flat fill to an existing control by hooking its
 * events, and keeps a static registry by name that DoPaint consults. OPPlainPanel and
 * OPPlainLayoutPanel fill themselves in OnPaint and skip background painting; like OPThemePanel,
 * they clear to transparent when DWM.IsEnabled and Transparent are both true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace sollavex.assistant.controls
{
    /// <summary>
    /// Round border control helper
    /// </summary>
    public class OPRoundBorderControlHelper : IDisposable
    {
        #region Private Members

        /// <summary>
        /// The control being painted; its Parent is read in DoPaint for the corner color.
        /// </summary>
        private Control m_panel;
        private Int32 m_level = 1;
        /// <summary>
        /// Title regions from the previous and the latest DoPaint; DoResize invalidates both, so
        /// the area of the old title is repainted and the new title is drawn.
        /// </summary>
        private Region m_oldtextrgn, m_textrgn;
        /// <summary>
        /// Client rectangle at the last DoResize; Rectangle.Empty means no resize has been handled
        /// yet, which DoResize treats as the first one.
        /// </summary>
        private Rectangle m_oldsize = Rectangle.Empty;

        #endregion

        public OPRoundBorderControlHelper(Control pnl, Int32 level)
        {
            m_panel = pnl;
            m_level = level;
        }

        /// <summary>
        /// Setting the level invalidates the whole panel so it repaints with the keys for the new
        /// level; unlike the panel classes, no range is checked here.
        /// </summary>
        public Int32 Level
        {
            get { return m_level; }
            set {
                m_level = value;
                m_panel.Invalidate();
            }
        }

        public Int32 RoundingDiameter
        {
            get { return OPTheme.M(String.Format("L{0}RoundPanelDiameter", Level)); }
        }

        /// <summary>
        /// Integer half of the diameter, so a diameter of 15 gives 7.
        /// </summary>
        public Int32 RoundingRadius
        {
            get { return OPTheme.M(String.Format("L{0}RoundPanelDiameter", Level)) / 2; }
        }

        /// <summary>
        /// Actual drawing of the expansion button
        /// </summary>
        public Rectangle DrawExpansionButton(Graphics g, Boolean bexpanded)
        {
            // The 10 by 10 box sits a third of the diameter in from the top-left corner, so a
            // diameter of 12 places it at offset 4.
            Int32 virtualpixeldiameter = OPTheme.M(String.Format("L{0}RoundPanelDiameter", Level));
            Int32 iExpansionButtonOffset = virtualpixeldiameter / 3;
            Rectangle rcExpand = new Rectangle(m_panel.ClientRectangle.Left + iExpansionButtonOffset, m_panel.ClientRectangle.Y + iExpansionButtonOffset, 10, 10);
            using (Pen p = new Pen(OPTheme.C(String.Format("L{0}RoundPanelTitle", Level))))
            {
                /* Draw rectangle expand or collapsed */
                g.SmoothingMode = SmoothingMode.HighSpeed;
                g.InterpolationMode = InterpolationMode.Low;
                g.DrawRectangle(p, rcExpand);
                // Shrinking by 3 leaves a 4 by 4 area inside the box. Its middle horizontal line
                // forms a minus, and the vertical line added when collapsed turns it into a plus.
                rcExpand.Inflate(-3, -3);
                Single xmiddle = rcExpand.Width / 2f;
                Single ymiddle = rcExpand.Height / 2f;
                g.DrawLine(p, rcExpand.Left, rcExpand.Top + ymiddle, rcExpand.Right, rcExpand.Top + ymiddle);
                if (!bexpanded)
                {
                    g.DrawLine(p, rcExpand.Left + xmiddle, rcExpand.Top, rcExpand.Left + xmiddle, rcExpand.Bottom);
                }
                // Growing back by 3 returns the full 10 by 10 box that was drawn.
                rcExpand.Inflate(3, 3);
            }
            return rcExpand;
        }

        /// <summary>
        /// Normal way to paint is with background parent/grandparent
        /// This technique improves so that children can be overlapped with
        /// other form panels
        /// </summary>
        public void DoPaint(StringAlignment halign, StringAlignment valign, StringFormatFlags sff,
            String stitle, Font fnt, PaintEventArgs e)
        {
            DoPaint(halign, valign, sff, stitle, fnt, e, false, false);
        }

        public Rectangle DoPaint(StringAlignment halign, StringAlignment valign, StringFormatFlags sff,
            String stitle, Font fnt, PaintEventArgs e, Boolean bexpandbutton, Boolean bexpanded)
        {
            Graphics g = e.Graphics;
            try
            {
                Int32 virtualpixeldiameter = OPTheme.M(String.Format("L{0}RoundPanelDiameter", Level));
                Int32 radius = virtualpixeldiameter / 2;
                // A null Parent throws here, and the catch below handles it.
                Color parentback = m_panel.Parent.BackColor;

                // When DWM.IsEnabled is true and the parent is a Form, an IOPPanel or a control
                // registered as an OPThemePanel, the corner color becomes Color.Empty.
                // DrawRoundedRectangle then clears the corners to transparent instead of filling
                // them with the parent's BackColor.
                if (DWM.IsEnabled)
                {
                    if (m_panel.Parent is Form)
                    {
                        parentback = Color.Empty;
                    }
                    else if (m_panel.Parent is IOPPanel)
                    {
                        parentback = Color.Empty;
                    }
                    else if (OPThemePanel.Find(m_panel.Parent) != null)
                    {
                        parentback = Color.Empty;
                    }
                }
                //Draw round background
                g.SmoothingMode = SmoothingMode.HighSpeed;
                GDIPlusHelpers.DrawRoundedRectangle(g, m_panel.ClientRectangle, Padding.Empty, virtualpixeldiameter, 
                    parentback,
                    OPTheme.C(String.Format("L{0}RoundPanelBack", Level)),
                    OPTheme.C(String.Format("L{0}RoundPanelBorder", Level)));

                //Draw title
                if (!String.IsNullOrEmpty(stitle))
                {
                    //Calc string Region
                    m_oldtextrgn = m_textrgn;
                    // The region saved into m_oldtextrgn just before this lets DoResize invalidate
                    // where the old title was; the new region is measured below.
                    Rectangle rctitle = m_panel.ClientRectangle;
                    if (bexpandbutton)
                    {
                        // With an expand box, the title starts after it: a third of the diameter
                        // for the box offset plus 12 for the 10-pixel box and 2 more pixels. A
                        // diameter of 12 gives 4 + 12 = 16.
                        Int32 moveto = (OPTheme.M(String.Format("L{0}RoundPanelDiameter", Level)) / 3) + 12;
                        rctitle.X += moveto;
                        rctitle.Width -= moveto;
                    }

                    // Padding of half the radius insets the title on every side, and true asks
                    // DrawText for the measured region that DoResize later invalidates.
                    m_textrgn = GDIPlusHelpers.DrawText(g, stitle, rctitle, new Padding(radius / 2), fnt,
                        OPTheme.C(String.Format("L{0}RoundPanelTitle", Level)), halign, valign, sff, true);
                }
                else
                {
                    // With no title, m_textrgn is null and DoResize adds no new title area.
                    m_textrgn = null;
                }

                if (!bexpandbutton)
                {
                    return Rectangle.Empty;
                }
            }
            catch(Exception ex)
            {
                // The exception is caught and its message and stack trace are passed to sip.Log.E,
                // so a failure here does not leave this method.
                sip.Log.E("An error occurred while to try to draw a rectangle. DoPaint(StringAlignment halign, StringAlignment valign, StringFormatFlags sff, \r\n\t\t\t            String stitle, Font fnt, PaintEventArgs e, Boolean bexpandbutton, Boolean bexpanded");
                sip.Log.E(String.Format("Error message: {0} \r\n Stack:{1}", ex.Message, ex.StackTrace));
            }
            // This line is also reached after a logged exception, so an asked-for button is still
            // drawn when the background failed.
            return bexpandbutton ? DrawExpansionButton(g, bexpanded) : Rectangle.Empty;
        }


        /// <summary>
        /// If you override resize, don't forget to invoke this.
        /// </summary>
        public void DoResize()
        {
            // Any exception during resize handling is swallowed, and in that case m_oldsize is not
            // updated.
            try
            {
                //No oldsize so initial paint
                if (m_oldsize == Rectangle.Empty)
                {
                    // The first call, or any call after an earlier resize that left an empty
                    // client area, invalidates the whole panel.
                    m_panel.Invalidate();
                }
                else
                {
                    Int32 w, h, ww;

                    //Paint Rect by checking wider
                    Rectangle rc = m_panel.ClientRectangle;
                    // Only a right strip, a bottom strip and the old and new title regions are
                    // invalidated, because the right and bottom borders and corners move with the
                    // size while the top-left part keeps its place.
                    Int32 virtualpixeldiameter = OPTheme.M(String.Format("L{0}RoundPanelDiameter", Level));
                    Int32 radius = virtualpixeldiameter / 2;
                    if (rc.Width > m_oldsize.Width)
                    {
                        ww = rc.Width - m_oldsize.Width;
                        // The right strip covers the added width plus radius + 1, capped at the
                        // full width; when the panel is not wider, it is radius + 1. For example,
                        // 100 wide growing to 120 with diameter 10 (radius 5) gives 20 + 5 + 1 =
                        // 26, so x 94 to 120 for a panel at x 0.
                        w = ww + radius + 1;
                        if (w > rc.Width)
                        {
                            w = rc.Width;
                        }
                    }
                    else
                    {
                        ww = 0;
                        w = radius + 1;
                    }

                    //Paint Rect by checking higher
                    if (rc.Height > m_oldsize.Height)
                    {
                        // The bottom strip follows the same rule on heights; with an unchanged
                        // height and radius 5, it is 6 pixels tall.
                        h = rc.Height - m_oldsize.Height + radius + 1;
                        if (h > rc.Height)
                        {
                            h = rc.Height;
                        }
                    }
                    else
                    {
                        h = radius + 1;
                    }

                    // rcnew spans the full height at the right edge, and rcnew2 spans the full
                    // width at the bottom edge.
                    Rectangle rcnew = new Rectangle(rc.Width + rc.X - w, rc.Y, w, rc.Height);
                    Rectangle rcnew2 = new Rectangle(rc.X, rc.Height + rc.Y - h, rc.Width, h);

                    Region r = new Region(rcnew);
                    r.Union(rcnew2);
                    if (m_oldtextrgn != null)
                    {
                        r.Union(m_oldtextrgn);
                    }
                    if (m_textrgn != null)
                    {
                        r.Union(m_textrgn);
                    }
                    m_panel.Invalidate(r);
                    r.Dispose();
                }
                // Stored after invalidating, so the next resize compares against this size.
                m_oldsize = m_panel.ClientRectangle;
            }
            catch
            {
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
    /// <summary>
    /// Applies the themed flat fill to an existing control without subclassing it. Instances are
    /// created only through Add and are kept in a static name registry for the life of the process.
    /// </summary>
    public class OPThemePanel
    {

        #region Private Members
        private static Dictionary<String, OPThemePanel> s_themedpanels = new Dictionary<String, OPThemePanel>();
        #endregion

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the name is already registered, so each
        /// name can be used once; the constructor hooks the control's events at this point.
        /// </summary>
        public static OPThemePanel Add(String spanel, Control cntrl)
        {
            OPThemePanel n = new OPThemePanel(cntrl);
            s_themedpanels.Add(spanel, n);
            return n;
        }
        /// <summary>
        /// Returns null for an unknown name.
        /// </summary>
        public static OPThemePanel Get(String spanel)
        {
            OPThemePanel p;
            if (!s_themedpanels.TryGetValue(spanel, out p))
            {
                p = null;
            }
            return p;
        }
        /// <summary>
        /// Linear scan comparing by reference; returns the first registered wrapper for the
        /// control, or null. DoPaint uses it to decide whether a parent has a theme fill.
        /// </summary>
        public static OPThemePanel Find(Control cntrl)
        {
            foreach (OPThemePanel op in s_themedpanels.Values)
            {
                if (op.Control == cntrl)
                {
                    return op;
                }
            }
            return null;
        }

        /// <summary>
        /// -1 marks a level not yet set; the Level getter turns it into 1 on first read.
        /// </summary>
        private Int32 m_level = -1;
        private Control m_cntrl;
        private OPThemePanel(Control cntrl)
        {
            m_cntrl = cntrl;
            // Paint and Resize are hooked so that OnPaint fills the control and each resize
            // repaints it fully; a SplitContainer also repaints when its splitter moves.
            m_cntrl.Paint += new PaintEventHandler(OnPaint);
            m_cntrl.Resize += new EventHandler(OnResize);
            if (m_cntrl is SplitContainer)
            {
                var sp = m_cntrl as SplitContainer;
                sp.SplitterMoved += new SplitterEventHandler(OnSplitterMoved);
            }
        }

        private void OnSplitterMoved(object sender, SplitterEventArgs e)
        {
            m_cntrl.Invalidate();
        }

        private void OnResize(object sender, EventArgs e)
        {
            m_cntrl.Invalidate();
        }

        public Control Control
        {
            get { return m_cntrl; }
        }

        private Boolean m_transparent = false;
        public Boolean Transparent
        {
            get { return m_transparent; }
            set { m_transparent = value;  }
        }

        public Int32 Level
        {
            get
            {
                if (m_level == -1)
                {
                    // The first read goes through the setter, so it also sets the control's
                    // BackColor to the level 1 back color.
                    Level = 1;
                }
                return m_level;
            }
            set
            {
                // Only 1 to 3 are accepted; any other value throws before the field or BackColor
                // changes.
                if (value < 1 || value > 3)
                {
                    throw new ArgumentException("Level can only be between 1 and 3");
                }
                m_level = value;
                Control.BackColor = OPTheme.C(String.Format("L{0}RoundPanelBack", m_level));
            }
        }

        private void OnPaint(Object sender, PaintEventArgs e)
        {
            // With DWM enabled and Transparent set, the area is cleared to ARGB 0,0,0,0 and
            // nothing else is drawn.
            if (DWM.IsEnabled && Transparent)
            {
                e.Graphics.Clear(Color.FromArgb(0, 0, 0, 0));
                return;
            }

            using (Brush b = new SolidBrush(OPTheme.C(String.Format("L{0}RoundPanelBack", Level))))
            {
                Rectangle rc = Control.ClientRectangle;
                // Filling the client rectangle grown by 2, under a clip to that rectangle, covers
                // every edge pixel.
                e.Graphics.SetClip(rc);
                e.Graphics.SmoothingMode = SmoothingMode.HighSpeed;
                rc.Inflate(2, 2);
                e.Graphics.FillRectangle(b, rc);
            }
        }
    }

    /// <summary>
    /// Panel that paints its whole area in OnPaint with the back color for its level.
    /// </summary>
    public class OPPlainPanel : Panel, IOPPanel
    {
        private Boolean m_transparent = false;
        private Int32 m_level = -1;
        public OPPlainPanel()
            : base()
        {
        }

        [DefaultValue(false)]
        public Boolean Transparent
        {
            get { return m_transparent; }
            set { m_transparent = value; }
        }

        [DefaultValue(1)]
        public Int32 Level
        {
            get
            {
                if (m_level == -1)
                {
                    // As in OPThemePanel, the first read sets level 1 and the matching BackColor.
                    Level = 1;
                }
                return m_level;
            }
            set
            {
                if (value < 1 || value > 3)
                {
                    throw new ArgumentException("Level can only be between 1 and 3");
                }
                m_level = value;
                this.BackColor = OPTheme.C(String.Format("L{0}RoundPanelBack", m_level));
            }
        }
        /// <summary>
        /// Background painting is skipped because OnPaint fills the whole client area itself,
        /// including the transparent case.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (DWM.IsEnabled && Transparent)
            {
                e.Graphics.Clear(Color.FromArgb(0, 0, 0, 0));
                return;
            }

            using (Brush b = new SolidBrush(OPTheme.C(String.Format("L{0}RoundPanelBack", Level))))
            {
                Rectangle rc = this.ClientRectangle;
                e.Graphics.SetClip(rc);
                e.Graphics.SmoothingMode = SmoothingMode.HighSpeed;
                rc.Inflate(2, 2);
                e.Graphics.FillRectangle(b, rc);
            }
        }
    }
    /// <summary>
    /// Table layout panel filled with BackColor, or with a gradient from BackColor to BackColor2
    /// when GradientFill is set; its Level is range-checked but not used for painting.
    /// </summary>
    public class OPPlainLayoutPanel : TableLayoutPanel, IOPPanel
    {
        private Boolean m_transparent = false;
        private Boolean m_gradientfill = false;
        private LinearGradientMode m_gradientmode = LinearGradientMode.Vertical;
        private Color m_backcolor2 = Color.White;
        private Int32 m_level = -1;
        public OPPlainLayoutPanel()
            : base()
        {
        }
        [DefaultValue(false)]
        public Boolean Transparent
        {
            get { return m_transparent; }
            set { m_transparent = value; }
        }

        [DefaultValue(false)]
        public Boolean GradientFill
        {
            get { return m_gradientfill; }
            set { m_gradientfill = value; }
        }

        [DefaultValue(LinearGradientMode.Vertical)]
        public LinearGradientMode GradientAngle
        {
            get { return m_gradientmode; }
            set { m_gradientmode = value; }
        }

        public Color BackColor2
        {
            get { return m_backcolor2; }
            set { m_backcolor2 = value; }
        }

        [DefaultValue(1)]
        public Int32 Level
        {
            get
            {
                if (m_level == -1)
                {
                    Level = 1;
                }
                return m_level;
            }
            set
            {
                if (value < 1 || value > 3)
                {
                    throw new ArgumentException("Level can only be between 1 and 3");
                }
                // Unlike the other panels, setting Level here leaves BackColor unchanged.
                m_level = value;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (DWM.IsEnabled && Transparent)
            {
                e.Graphics.Clear(Color.FromArgb(0, 0, 0, 0));
                return;
            }

            Rectangle rc = this.ClientRectangle;
            Brush b = null;
            if (m_gradientfill)
            {
                // The gradient runs across the client rectangle from BackColor to BackColor2 in
                // the direction given by GradientAngle.
                b = new LinearGradientBrush(rc, this.BackColor, this.BackColor2, m_gradientmode);
            }
            else
            {
                b = new SolidBrush(this.BackColor);
            }
            e.Graphics.SetClip(rc);
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            rc.Inflate(2, 2);
            e.Graphics.FillRectangle(b, rc);
            b.Dispose();
        }
    }
}
