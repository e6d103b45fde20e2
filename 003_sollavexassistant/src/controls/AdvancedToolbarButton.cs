using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace sollavex.assistant.controls
{
    /// <summary>
    /// Keeps the image variants of a toolbar button for caching
    /// </summary>
    struct ImageMembers
    {
        public Image Clickedbuttonimg;
        public Image Hoverbuttonimg;
        public Image Checkedbuttonimg;
        public Image Disabledbuttonimg;
        public Image Buttonimg;

        public ImageMembers(Image buttonimg, Image disabledbuttonimg, Image hoverbuttonimg, Image clickedbuttonimg, Image checkedbuttonimg)
        {
            this.Clickedbuttonimg = clickedbuttonimg;
            this.Hoverbuttonimg = hoverbuttonimg;
            this.Checkedbuttonimg = checkedbuttonimg;
            this.Disabledbuttonimg = disabledbuttonimg;
            this.Buttonimg = buttonimg;
        }
    }
    /// <summary>
    /// Class for an AdvancedToolBar button object
    /// </summary>
    public class AdvancedToolBarButton
    {
        //container
        internal AdvancedToolBar m_container = null;

        /// <summary>
        /// Shared across all buttons and keyed by the image Tag text, so images with the same Tag
        /// reuse the same derived images.
        /// </summary>
        private static Dictionary<string, ImageMembers> s_imagecache = new Dictionary<string, ImageMembers>();

        //click delegate
        private EventHandler m_buttonclickhandler;

        //tag by which you can track button
        private object m_tag;

        //check whether this is a separator or button
        private bool m_separator = false;

        //check wether this is a toggle button or normal button

        private bool m_togglebutton = false;

        //check wether toggle button is checked or not
        private bool m_checked = false;

        //for buttons graphics
        internal Image m_clickedbuttonimg;

        //for hover effect
        internal Image m_hoverbuttonimg;

        //for toggle buttons
        internal Image m_checkedbuttonimg;

        //for grayscaling
        internal Image m_disabledbuttonimg;

        //for normal use
        private Image m_buttonimg;

        //tooltip
        private string m_tooltip;

        //for identification
        private string m_name = string.Empty;

        //enabled if true
        private bool m_enabled = true;

        //text displayed for button
        private string m_text = string.Empty;

        //button bounds
        internal Rectangle m_bounds = Rectangle.Empty;

        /// <summary>
        /// Constructs a separator
        /// </summary>
        public AdvancedToolBarButton()
        {
            // The parameterless constructor always produces a separator.
            m_separator = true;
        }

        /// <summary>
        /// Initializes with a name and an image
        /// </summary>
        /// <param name="sname"></param>
        /// <param name="img"></param>
        public AdvancedToolBarButton(string sname, Image img)
        {

            i_construct(sname, img, null, null, null);

        }

        /// <summary>
        /// Initializes with name, image and text
        /// </summary>
        /// <param name="sname"></param>
        /// <param name="img"></param>
        /// <param name="stext"></param>
        public AdvancedToolBarButton(string sname, Image img, string stext)
        {
            i_construct(sname, img, stext, null, null);

        }
        /// <summary>
        /// Initializes with name, image, text and tooltip
        /// </summary>
        /// <param name="sname"></param>
        /// <param name="img"></param>
        /// <param name="stext"></param>
        /// <param name="stooltip"></param>
        public AdvancedToolBarButton(string sname, Image img, string stext, string stooltip)
        {
            i_construct(sname, img, stext, stooltip, null);

        }
        /// <summary>
        /// client code to give image, text, and event handler
        /// </summary>
        /// <param name="sname"></param>
        /// <param name="img"></param>
        /// <param name="stext"></param>
        /// <param name="clickhandler"></param>
        public AdvancedToolBarButton(string sname, Image img, string stext, EventHandler clickhandler)
        {
            i_construct(sname, img, stext, null, clickhandler);
        }

        public AdvancedToolBarButton(string sname, Image img, string stext, string stooltip, EventHandler clickhandler)
        {
            i_construct(sname, img, stext, stooltip, clickhandler);
        }

        /// <summary>
        /// client code to give image, text, and event handler
        /// </summary>
        /// <param name="sname"></param>
        /// <param name="simageresourcename"></param>
        /// <param name="stext"></param>
        /// <param name="clickhandler"></param>
        public AdvancedToolBarButton(string sname, string simageresourcename, string stext, EventHandler clickhandler)
        {
            i_construct(sname, simageresourcename, stext, null, clickhandler);
        }

        public AdvancedToolBarButton(string sname, string simageresourcename, string stext, string stooltip, EventHandler clickhandler)
        {

            i_construct(sname, simageresourcename, stext, stooltip, clickhandler);
        }

        /// <summary>
        /// Name by which button can be identified
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }

        }

        /// <summary>
        /// Common initilization
        /// </summary>
        /// <param name="sname"></param>
        /// <param name="simageresourcename"></param>
        /// <param name="stext"></param>
        /// <param name="clickhandler"></param>
        private void i_construct(string sname, string simageresourcename, string stext, string stooltip, EventHandler clickhandler)
        {
            // Loads the image from resources, then goes through the common path including the
            // image cache.
            i_construct(sname, GDIPlusHelpers.ImageFromResource(simageresourcename), stext, stooltip, clickhandler);
        }

        /// <summary>
        /// common initilization
        /// </summary>
        /// <param name="sname"></param>
        /// <param name="img"></param>
        /// <param name="stext"></param>
        /// <param name="stooltip"></param>
        /// <param name="clickhandler"></param>
        private void i_construct(string sname, Image img, string stext, string stooltip, EventHandler clickhandler)
        {

            this.m_name = sname;
            // Setting through the Image property builds or fetches the disabled, hover, clicked
            // and checked variants.
            this.Image = img;
            this.m_text = stext;
            this.m_tooltip = stooltip;
            this.m_buttonclickhandler = clickhandler;

        }

        /// <summary>
        /// Update the contianer if button changes
        /// </summary>
        /// <param name="bcalculatebounds">also calculate bounds</param>
        private void UpdateContainer(bool bcalculatebounds)
        {
            if (m_container == null)
                return;

            if (bcalculatebounds)
                m_container.CalculateBounds();

            // Text changes need a new layout; state and image changes only need a repaint.
            m_container.Invalidate();
        }

        /// <summary>
        /// delegate setting
        /// </summary>
        public EventHandler ButtonClickHandler
        {
            set { m_buttonclickhandler = value; }
        }

        /// <summary>
        /// Invokes the click delegate
        /// </summary>
        internal void OnClickHandler()
        {
            // With no handler, a toggle button does not flip its check state either.
            if (m_buttonclickhandler == null)
                return;

            // The check state flips before the handler runs, so the handler sees the new value.
            if (m_togglebutton)
                this.Checked = !this.Checked;

            m_buttonclickhandler(this, new EventArgs());

        }

        /// <summary>
        /// A user-defined object for tracking this button or doing magical things :)
        /// </summary>
        public object Tag
        {
            get
            {
                return m_tag;
            }
            set
            {
                m_tag = value;
            }
        }

        /// <summary>
        /// Mark this as a Separtor button. It appears as invisible, so used to separate different buttons
        /// </summary>
        public bool Separator
        {
            get { return m_separator; }
            set { m_separator = value; }
        }

        /// <summary>
        /// Mark this as toggle button instead of normal button
        /// </summary>
        public bool ToggleButton
        {
            get
            {
                return m_togglebutton;
            }
            set
            {
                m_togglebutton = value;

            }
        }

        /// <summary>
        /// if toggle button is ticked or unticked
        /// </summary>
        public bool Checked
        {
            get { return m_checked; }
            set
            {
                if (m_checked == value)
                    return;

                m_checked = value;
                UpdateContainer(false);

            }
        }

        /// <summary>
        /// Whether button is enabled
        /// This causes auto gray scaling of images
        /// </summary>
        public bool Enabled
        {
            get
            {
                // A disabled toolbar makes every button report disabled, while the stored flag is
                // kept.
                if (m_container != null)
                    if (!m_container.Enabled)
                        return false;

                return m_enabled;

            }
            set
            {
                if (m_enabled == value)
                    return;

                if (m_container != null)
                    m_container.IsDirty = true;

                m_enabled = value;

                UpdateContainer(false);


            }
        }

        /// <summary>
        /// Determines what button image will be drawn a bitmap supported only
        /// </summary>
        public Image Image
        {
            get
            {
                return m_buttonimg;
            }
            set
            {
                // The image must have a non-null Tag, otherwise ToString throws; an empty Tag text
                // skips the cache.
                if (value.Tag.ToString() != string.Empty)
                {

                    // Setting an image with the same Tag as the current one does nothing.
                    if (this.m_buttonimg != null)
                        if (m_buttonimg.Tag.Equals(value.Tag))
                            return;

                    // A cache hit copies all five images and skips building variants; IsDirty is
                    // not set on this path.
                    if (s_imagecache.ContainsKey(value.Tag.ToString()))
                    {
                        ImageMembers imgs = s_imagecache[value.Tag.ToString()];
                        m_buttonimg = imgs.Buttonimg;
                        m_disabledbuttonimg = imgs.Disabledbuttonimg;
                        m_hoverbuttonimg = imgs.Hoverbuttonimg;
                        m_clickedbuttonimg = imgs.Clickedbuttonimg;
                        m_checkedbuttonimg = imgs.Checkedbuttonimg;
                        UpdateContainer(false);
                        return;
                    }
                }

                if (m_container != null)
                    m_container.IsDirty = true;

                //normal image
                this.m_buttonimg = value;
                //grayscale image
                m_disabledbuttonimg = ImageHelper.GrayScale(new Bitmap(this.m_buttonimg), 0.3F);
                m_hoverbuttonimg = ImageHelper.Tint(new Bitmap(this.m_buttonimg), Color.FromArgb(128, OPTheme.C(OPThemeColors.Hover)));
                m_clickedbuttonimg = ImageHelper.Tint(new Bitmap(this.m_buttonimg), Color.FromArgb(128, OPTheme.C(OPThemeColors.Highlight)));
                m_checkedbuttonimg = ImageHelper.Tint(new Bitmap(this.m_buttonimg), Color.FromArgb(128, OPTheme.C(OPThemeColors.Highlight)));
                if (value.Tag.ToString() != string.Empty)
                {
                    // Variants are stored under the Tag text for later buttons using an image with
                    // the same Tag.
                    s_imagecache[value.Tag.ToString()] = new ImageMembers(this.m_buttonimg, m_disabledbuttonimg, m_hoverbuttonimg, m_clickedbuttonimg, m_checkedbuttonimg);

                }
            }
        }

        /// <summary>
        /// Text displayed beside the image
        /// </summary>
        public string Text
        {
            get
            {
                return m_text;
            }
            set
            {
                if (m_text == value)
                    return;

                this.m_text = value;
                UpdateContainer(true);
            }
        }

        /// <summary>
        /// to set tool tip
        /// </summary>
        public string ToolTip
        {
            get
            {
                // With no tooltip set, the button text is used; an explicit empty string
                // suppresses the tooltip.
                if (m_tooltip == null)
                    return m_text;

                return m_tooltip;
            }
            set
            {
                m_tooltip = value;
            }
        }

        /// <summary>
        /// Checks to see if Mouse is over a button.Used internally by Container
        /// </summary>
        /// <param name="pnt"></param>
        /// <returns></returns>
        internal bool HitTest(Point pnt)
        {
            if (this.Separator)
                return false;

            if (m_bounds == Rectangle.Empty)
                return false;

            // Uses the button's own flag, not Enabled, so the toolbar's enabled state does not
            // affect the hit test.
            if (!m_enabled)
                return false;

            return m_bounds.Contains(pnt);

        }

    }



}
