/*
 * Provides a reusable off-screen bitmap for flicker-free drawing, plus static GDI+ helpers for
 * drawing and for loading embedded resources. A caller asks GDIPlusBackBuffer.Get for a Graphics
 * sized to its target, draws into it, then calls Flip to copy the requested area onto the real
 * surface. The bitmap is kept between calls and is only reallocated when a larger size is
 * requested. GDIPlusHelpers loads images and cursors from the executing assembly's manifest
 * resources into static caches keyed by the name passed in. It also paints filled and rounded
 * rectangles and padded, optionally outlined text; the rectangle helpers leave the Graphics clip
 * set to the target rectangle when they return.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace sollavex.assistant.controls
{
    /// <summary>
    /// Creation of a back buffer under GDI+ having the given pixel format
    /// This back buffer is only replaced when it is too small
    /// It is grown in steps of 256 pixels everytime we need a bigger one
    /// </summary>
    public class GDIPlusBackBuffer : IDisposable
    {
        /// <summary>
        /// Pixel format for every bitmap this buffer allocates; the constructor accepts only the
        /// four formats it checks.
        /// </summary>
        private PixelFormat m_pixform;
        /// <summary>
        /// Size passed to the latest Get; Flip copies only this area, which can be smaller than the
        /// bitmap because the bitmap is rounded up and never shrinks.
        /// </summary>
        private Size m_sz;
        /// <summary>
        /// Reused bitmap; it is null before the first Get and after Dispose, and in that case the
        /// next Get allocates a new one.
        /// </summary>
        private Bitmap m_backbuffer;

        /// <summary>
        /// Defaults to 32 bits per pixel with alpha, the only accepted format that has an alpha
        /// channel.
        /// </summary>
        public GDIPlusBackBuffer()
            : this(PixelFormat.Format32bppArgb)
        {
        }

        /// <summary>
        /// Throws ArgumentException for any format other than 32bpp ARGB, 24bpp RGB, 16bpp 565 or
        /// 16bpp 555.
        /// </summary>
        public GDIPlusBackBuffer(PixelFormat pixelformat)
        {
            //Validate pixelformat
            if (pixelformat != PixelFormat.Format32bppArgb &&
                pixelformat != PixelFormat.Format24bppRgb &&
                pixelformat != PixelFormat.Format16bppRgb565 &&
                pixelformat != PixelFormat.Format16bppRgb555)
            {
                //Error out
                throw new ArgumentException("Pixel Format not supported");
            }
            m_pixform = pixelformat;
        }

        /// <summary>
        /// Gets the backbuffer and a graphics object to go with it
        /// </summary>
        /// <param name="sz">size of the backbuffer we need</param>
        /// <returns></returns>
        public Graphics Get(Size sz)
        {
            //Save position and size
            m_sz = sz;

            //Calc width and height
            int iwidth = sz.Width & (~0xff);
            // Each dimension is rounded down to a multiple of 256, and if that lost anything, 255
            // is added: width 300 gives 256 and then 511, width 256 stays 256, and width 0 stays
            // 0. Sizes that land in the same step reuse the bitmap instead of reallocating it on
            // every small resize.
            if (iwidth < sz.Width)
            {
                iwidth += 0xff;
            }
            int iheight = sz.Height & (~0xff);
            if (iheight < sz.Height)
            {
                iheight += 0xff;
            }

            if (m_backbuffer != null)
            {
                // The old bitmap is replaced only when it is too small in either dimension. A
                // larger one is kept, so the buffer never shrinks, and the old bitmap is disposed
                // before the new allocation.
                if (m_backbuffer.Width < iwidth ||
                    m_backbuffer.Height < iheight)
                {
                    m_backbuffer.Dispose();
                    m_backbuffer = null;
                }
            }

            if (m_backbuffer == null)
            {
                // Math.Max turns a zero width or height into 1, because a Bitmap cannot have a
                // zero dimension.
                m_backbuffer = new Bitmap(Math.Max(iwidth, 1), Math.Max(iheight, 1), m_pixform);
            }

            // A new Graphics is created on every call and is not kept here, so the caller disposes
            // it. It draws on the shared bitmap, which the next Get may dispose and replace.
            return Graphics.FromImage(m_backbuffer);
        }

        /// <summary>
        /// Flips buffer on the given gdi+ graphics surface
        /// </summary>
        /// <param name="gdst"></param>
        public void Flip(Graphics gdst)
        {
            // Does nothing before the first Get or after Dispose.
            if (m_backbuffer != null)
            {
                // SourceCopy writes the buffer's pixels, alpha included, over the destination
                // instead of blending them, and the high-speed settings keep the copy cheap.
                gdst.CompositingMode = CompositingMode.SourceCopy;
                gdst.CompositingQuality = CompositingQuality.HighSpeed;
                gdst.SmoothingMode = SmoothingMode.HighSpeed;
                // Only the area from the origin up to the last requested size is drawn, at 1:1
                // scale, so the unused rounded-up part of the bitmap never reaches the target.
                gdst.DrawImageUnscaledAndClipped(m_backbuffer, new Rectangle(0, 0, m_sz.Width, m_sz.Height));
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Destroys any allocated objects
        /// </summary>
        public void Dispose()
        {
            if (m_backbuffer != null)
            {
                m_backbuffer.Dispose();
            }
            // Clearing the field makes repeated Dispose calls harmless and lets a later Get
            // allocate a fresh bitmap.
            m_backbuffer = null;
        }

        #endregion
    }

    /// <summary>
    /// Static helpers; the two caches below are static and never emptied, so every cached bitmap
    /// and cursor lives until the process ends.
    /// </summary>
    public static class GDIPlusHelpers
    {
        #region Private Members
        /// <summary>
        /// Bitmaps keyed by the exact name passed to ImageFromResource. The key is case-sensitive
        /// even though the resource lookup is not, so names that differ only in case load separate
        /// copies.
        /// </summary>
        private static System.Collections.Generic.Dictionary<String, Bitmap> s_imagecache = new System.Collections.Generic.Dictionary<String, Bitmap>();
        /// <summary>
        /// Cursors keyed by the exact name passed to CursorFromResource, under the same
        /// case-sensitive rule.
        /// </summary>
        private static System.Collections.Generic.Dictionary<String, Cursor> s_cursorcache = new System.Collections.Generic.Dictionary<String, Cursor>();

        /// <summary>
        /// Win32 call that builds a cursor handle from a file path, which is why CursorFromResource
        /// first writes the resource to disk.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern IntPtr LoadCursorFromFile(String lpFileName);
        #endregion

        /// <summary>
        /// Given a resource name, construct a standard stream from it, regardless of size.
        /// </summary>
        /// <param name="sresourcename"></param>
        /// <returns></returns>
        public static System.IO.Stream StreamFromResource(String sresourcename)
        {
            // Names are compared lowercased and by suffix, so arrow.png matches any manifest name
            // ending in arrow.png, such as one with a namespace prefix. When several names end the
            // same way, the first in the returned order wins.
            String[] manifestResourceNames = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames();
            foreach (String rn in manifestResourceNames)
            {
                if (rn.ToLower().EndsWith(sresourcename.ToLower()))
                {
                    return System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(rn);
                }
            }
            // An unknown name throws a plain Exception rather than returning null, so
            // ImageFromResource and CursorFromResource cache nothing for it.
            throw new Exception("Resource not found.");
        }

        /// <summary>
        /// Gets an image from an embedded resource.  And cache it as well.
        /// </summary>
        /// <param name="sresourcename"></param>
        /// <returns></returns>
        public static Image ImageFromResource(String sresourcename)
        {
            Bitmap bmp;
            // Cache hits return the same Bitmap instance to every caller, so callers must not
            // dispose or alter it.
            if (!s_imagecache.TryGetValue(sresourcename, out bmp))
            {
                // The resource stream is not disposed here, because a Bitmap built from a stream
                // can read from it for as long as the bitmap lives.
                bmp = new Bitmap(StreamFromResource(sresourcename));
                bmp.Tag = sresourcename;
                s_imagecache[sresourcename] = bmp;
            }
            return bmp;
        }

        /// <summary>
        /// Gets a cursor from an embedded resource. And also cache it as well.
        /// </summary>
        /// <param name="sresourcename"></param>
        /// <returns></returns>
        public static Cursor CursorFromResource(String sresourcename)
        {
            Cursor cur;
            if (!s_cursorcache.TryGetValue(sresourcename, out cur))
            {
                // GetTempFileName creates an empty, uniquely named file, which WriteAllBytes then
                // overwrites with the resource bytes.
                String tempfile = System.IO.Path.GetTempFileName();
                System.IO.Stream mstrm = StreamFromResource(sresourcename);
                Byte[] mbuf = new byte[mstrm.Length];
                mstrm.Read(mbuf, 0, mbuf.Length);
                mstrm.Dispose();
                System.IO.File.WriteAllBytes(tempfile, mbuf);
                try
                {
                    // The cursor is cached only when construction succeeds, so a failed load is
                    // tried again on the next call.
                    cur = new Cursor(LoadCursorFromFile(tempfile));
                    s_cursorcache[sresourcename] = cur;
                }
                finally
                {
                    // The file can be deleted once the cursor handle exists, because the handle
                    // no longer needs the file; it is also deleted when loading fails.
                    System.IO.File.Delete(tempfile);
                }
            }
            return cur;
        }

        public static void DrawFilledRectangle(Graphics g, Rectangle rc, Color fillcolor)
        {
            // Color.Empty means no fill: the area is cleared to ARGB 0,0,0,0 instead of being
            // painted.
            Brush b = fillcolor == Color.Empty ? null : new SolidBrush(fillcolor);
            // Clipping to rc and then filling rc grown by 2 pixels on each side paints exactly rc
            // with no gap at its edges. rc is a copy, so the inflation does not reach the caller.
            g.SetClip(rc);
            rc.Inflate(2, 2);
            if (b != null)
            {
                g.FillRectangle(b, rc);
            }
            else
            {
                g.Clear(Color.FromArgb(0, 0, 0, 0));
            }
            rc.Inflate(-2, -2);
            // The clip is left at rc when the method returns, replacing any clip the caller had
            // set.
            g.SetClip(rc);
            if (b != null)
            {
                b.Dispose();
            }
        }

        /// <summary>
        /// Garantees no alpha
        /// </summary>
        public static Color RebuildColorNoAlpha(Color col)
        {
            // FromArgb with three components sets alpha to 255, so a half-transparent (128, 10,
            // 20, 30) becomes an opaque (255, 10, 20, 30).
            return Color.FromArgb(col.R, col.G, col.B);
        }

        public static Color InverseColor(Color col)
        {
            // Each channel becomes 255 minus itself and alpha becomes 255, so (10, 200, 255) turns
            // into (245, 55, 0).
            return Color.FromArgb(0xff - col.R, 0xff - col.G, 0xff - col.B);
        }

        public static void DrawRoundedRectangle(Graphics g, Int32 ix, Int32 iy, Int32 iwidth, Int32 iheight,
            Padding pad,
            Int32 idiameter, Brush outerbrush, Brush fillbrush, Pen borderpen)
        {
            DrawRoundedRectangle(g, new Rectangle(ix, iy, iwidth, iheight), pad, idiameter, outerbrush, fillbrush, borderpen);
        }

        /// <summary>
        /// Sizes are independent from DPI, they are to be passed in virtual pixels
        /// </summary>
        /// <param name="g"></param>
        public static void DrawRoundedRectangle(Graphics g, Rectangle rc,
            Padding pad,
            Int32 idiameter, Color outercolor, Color fillcolor, Color bordercolor)
        {
            // Color.Empty selects null for a part, which the brush overload treats as clearing the
            // outer area, skipping the fill or skipping the border. Only the objects created here
            // are disposed after drawing.
            Brush outerbrush = outercolor == Color.Empty ? null : new SolidBrush(outercolor);
            Brush fillbrush = fillcolor == Color.Empty ? null : new SolidBrush(fillcolor);
            Pen borderpen = bordercolor == Color.Empty ? null : new Pen(bordercolor, 1);

            DrawRoundedRectangle(g, rc, pad, idiameter, outerbrush, fillbrush, borderpen);

            if (outerbrush != null)
            {
                outerbrush.Dispose();
            }
            if (fillbrush != null)
            {
                fillbrush.Dispose();
            }
            if (borderpen != null)
            {
                borderpen.Dispose();
            }
        }
        /// <summary>
        /// Sizes are independent from DPI, they are to be passed in virtual pixels
        /// </summary>
        /// <param name="g"></param>
        public static void DrawRoundedRectangle(Graphics g, Rectangle rc,
            Padding pad,
            Int32 idiameter, Brush outerbrush, Brush fillbrush, Pen borderpen)
        {
            // Width and height are reduced by 1 because a 1-pixel DrawRectangle or DrawPath covers
            // one pixel beyond the given size. For rc 0,0,100,50 with no padding, the shape spans
            // x 0 to 99 and y 0 to 49, the last pixels of rc.
            Int32 ix = rc.X;
            Int32 iy = rc.Y;
            Int32 iwidth = rc.Width - 1;
            Int32 iheight = rc.Height - 1;

            // Padding then moves the shape inward from each side; with padding 2 on all sides, the
            // example becomes 2,2,95,45.
            ix += pad.Left;
            iy += pad.Top;
            iwidth -= (pad.Left + pad.Right);
            iheight -= (pad.Top + pad.Bottom);

            // A diameter of zero or less draws square corners. The clip is rc minus the inner
            // rectangle, so the outer brush or the transparent clear covers only the band outside
            // the shape.
            if (idiameter <= 0)
            {
                Rectangle rc2 = new Rectangle(ix, iy, iwidth, iheight);
                g.SetClip(rc);
                g.SetClip(rc2, CombineMode.Exclude);

                rc.Inflate(2, 2);
                if (outerbrush != null)
                {
                    g.FillRectangle(outerbrush, rc);
                }
                else
                {
                    g.Clear(Color.FromArgb(0, 0, 0, 0));
                }

                // The clip is reset to rc before filling and stroking, so the fill and border are
                // limited to rc and the clip stays at rc on return.
                rc.Inflate(-2, -2);
                g.SetClip(rc);

                if (fillbrush != null)
                {
                    g.FillRectangle(fillbrush, rc2);
                }
                if (borderpen != null)
                {
                    g.DrawRectangle(borderpen, rc2);
                }
            }
            else
            {
                using (GraphicsPath gp1 = new GraphicsPath())
                {
                    // Four quarter arcs, each in an idiameter square at one corner, are added
                    // clockwise: top-left from 180 to 270 degrees, then top-right, bottom-right
                    // and bottom-left. CloseAllFigures joins them with the straight sides.
                    gp1.AddArc(ix, iy, idiameter, idiameter, 180, 90);
                    gp1.AddArc((ix + iwidth) - idiameter, iy, idiameter, idiameter, 270, 90);
                    gp1.AddArc((ix + iwidth) - idiameter, (iy + iheight) - idiameter, idiameter, idiameter, 0, 90);
                    gp1.AddArc(ix, (iy + iheight) - idiameter, idiameter, idiameter, 90, 90);
                    gp1.CloseAllFigures();

                    g.SetClip(rc);
                    // Excluding the path from rc leaves only the four corner areas outside the
                    // curves for the outer brush or the transparent clear.
                    g.SetClip(gp1, CombineMode.Exclude);

                    rc.Inflate(2, 2);
                    if (outerbrush != null)
                    {
                        g.FillRectangle(outerbrush, rc);
                    }
                    else
                    {
                        g.Clear(Color.FromArgb(0, 0, 0, 0));
                    }

                    rc.Inflate(-2, -2);
                    g.SetClip(rc);

                    if (fillbrush != null)
                    {
                        g.FillPath(fillbrush, gp1);
                    }
                    if (borderpen != null)
                    {
                        g.DrawPath(borderpen, gp1);
                    }
                }
            }
        }


        public static Region DrawSpecialText(Graphics g, String stext, Rectangle rc, Padding pad,
            Font fnt, Color textcolor, Color backcolor, StringAlignment halign, StringAlignment valign, StringFormatFlags sff,
            Boolean bmeasure)
        {
            // Both brushes are disposed after the inner call; the returned Region is a separate
            // object and stays usable.
            using (Brush backbrush = new SolidBrush(backcolor))
            {
                using (Brush textbrush = new SolidBrush(textcolor))
                {
                    return DrawSpecialText(g, stext, rc, pad, fnt, textbrush, backbrush, halign, valign, sff, bmeasure);
                }
            }
        }

        public static Region DrawSpecialText(Graphics g, String stext, Rectangle rc, Padding pad,
                Font fnt, Brush textbrush, Brush backbrush, StringAlignment halign, StringAlignment valign, StringFormatFlags sff,
                Boolean bmeasure)
        {
            Region r = null;
            // The back brush is drawn four times, shifted one pixel left, up, right and down
            // (offsets -1,0 then 0,-1 then 1,0 then 0,1), and the text brush is drawn last at the
            // original position, outlining the text in the back color. Only the last call can
            // measure, so the returned Region covers the unshifted text, or is null when bmeasure
            // is false.
            rc.Offset(-1, 0);
            r = DrawText(g, stext, rc, pad, fnt, backbrush, halign, valign, sff, false);
            rc.Offset(1, -1);
            r = DrawText(g, stext, rc, pad, fnt, backbrush, halign, valign, sff, false);
            rc.Offset(1, 1);
            r = DrawText(g, stext, rc, pad, fnt, backbrush, halign, valign, sff, false);
            rc.Offset(-1, 1);
            r = DrawText(g, stext, rc, pad, fnt, backbrush, halign, valign, sff, false);
            rc.Offset(0, -1);
            r = DrawText(g, stext, rc, pad, fnt, textbrush, halign, valign, sff, bmeasure);
            return r;
        }

        public static void DrawText(Graphics g, String stext, Rectangle rc, Padding pad, Font fnt,
            Color textcolor, StringAlignment halign, StringAlignment valign, StringFormatFlags sff)
        {
            using (Brush textbrush = new SolidBrush(textcolor))
            {
                DrawText(g, stext, rc, pad, fnt, textbrush, halign, valign, sff, false);
            }
        }

        public static Region DrawText(Graphics g, String stext, Rectangle rc, Padding pad, Font fnt,
            Color textcolor, StringAlignment halign, StringAlignment valign, StringFormatFlags sff, Boolean bmeasure)
        {
            // The temporary brush is disposed after drawing; the measured Region, when requested,
            // is a separate object handed to the caller.
            using (Brush textbrush = new SolidBrush(textcolor))
            {
                return DrawText(g, stext, rc, pad, fnt, textbrush, halign, valign, sff, bmeasure);
            }
        }

        public static void DrawText(Graphics g, String stext, Rectangle rc, Padding pad, Font fnt,
            Brush textbrush, StringAlignment halign, StringAlignment valign, StringFormatFlags sff)
        {
            DrawText(g, stext, rc, pad, fnt, textbrush, halign, valign, sff, false);
        }

        public static Region DrawText(Graphics g, String stext, Rectangle rc, Padding pad, Font fnt,
            Brush textbrush, StringAlignment halign, StringAlignment valign, StringFormatFlags sff,
            Boolean bmeasure)
        {
            using (StringFormat sf = new StringFormat())
            {
                sf.FormatFlags = sff;
                sf.Alignment = halign;
                sf.LineAlignment = valign;
                // EllipsisCharacter cuts text that does not fit the padded rectangle at a
                // character boundary and appends an ellipsis.
                sf.Trimming = StringTrimming.EllipsisCharacter;

                // Padding shrinks the layout rectangle on each side before both drawing and
                // measuring, so the measured region matches what was drawn.
                rc.X += pad.Left;
                rc.Y += pad.Top;
                rc.Width -= (pad.Left + pad.Right);
                rc.Height -= (pad.Top + pad.Bottom);
                g.DrawString(stext, fnt, textbrush, rc, sf);

                if (bmeasure)
                {
                    // MeasureCharacterRanges returns regions only for the ranges set on the
                    // StringFormat, so the whole text is set as the one range.
                    sf.SetMeasurableCharacterRanges(new CharacterRange[] { new CharacterRange(0, stext.Length) });
                    Region[] lrgns = g.MeasureCharacterRanges(stext, fnt, rc, sf);
                    if (lrgns.Length >= 1)
                    {
                        return lrgns[0];
                    }
                }
            }
            // Null is returned when bmeasure is false or when no region came back.
            return null;
        }
    }
}
