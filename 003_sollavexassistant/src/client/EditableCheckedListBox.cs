/*
 * A checked list box that lets a left click change an item's check state only when the click lands
 * within the check-box width at the left edge, and lets a right click mark one item as primary.
 * Mouse down sets a flag that the ItemCheck handler reads to undo unwanted toggles, and mouse up
 * clears it. The primary item is kept checked, and OnDrawItem paints an icon and a localized label
 * at its right edge.
 */
namespace sollavex.assistant.client
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using sollavex.data;
    using sollavex.assistant.controls;

    /// This control performs checking of individual checked list items
    /// Events:
    /// See documentation of CheckedListBox class
    /// -item check event is discarded if mouse down was not over the check box
    public class EditableCheckedListBox : System.Windows.Forms.CheckedListBox
    {

        public delegate void VoidODelegateObjectObject(object sender, object args);
        public VoidODelegateObjectObject ItemUpdateEvent;
        private Image mImgPrimary = null;


        /// <summary>
        /// True between mouse down and mouse up when a non-right press lands right of the check-box
        /// width; while it is set, every ItemCheck is reverted.
        /// </summary>
        private bool ignoreCheck = false;
        private int itemSelected = -1;
        /// <summary>
        /// Index of the primary item, or -1 for none.
        /// </summary>
        public int mPrimaryProfileIndex = -1;



        public EditableCheckedListBox()
            : base()
        {
            this.InitializeComponent();
            this.SuspendLayout();
            this.Dock = System.Windows.Forms.DockStyle.Top;
            this.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.ItemHeight = 16;

            mImgPrimary = GDIPlusHelpers.ImageFromResource("PrimaryIcon_16x16.png"); 

            MouseDown += new MouseEventHandler(EditableCheckedListBox_MouseDown);
            MouseUp += new MouseEventHandler(EditableCheckedListBox_MouseUp);

            this.ItemCheck += new ItemCheckEventHandler(EditableCheckedListBox_ItemCheck);
        }

        private void EditableCheckedListBox_MouseUp(object sender, MouseEventArgs e)
        {
            // Cleared first so that the re-check below is not reverted by the ItemCheck handler.
            ignoreCheck = false;
            int itemIndex = this.IndexFromPoint(e.Location);

            // Releasing over the primary item checks it again, so clicking its check box cannot
            // leave it unchecked.
            if ((itemIndex > -1) && (mPrimaryProfileIndex == itemIndex))
            {
                SetItemChecked(itemIndex, true);
            }
        }

        /// <summary>
        /// With a check width of 13, a left click at x = 20 sets the flag and the toggle is undone,
        /// while a click at x = 5 leaves it clear and the item toggles.
        /// </summary>
        private void EditableCheckedListBox_MouseDown(object sender, MouseEventArgs e)
        {
            // Are we going to ignore check events?
            // Lets ignore event for both mouse check events
            ignoreCheck = (e.X > SystemInformation.MenuCheckSize.Width) && (e.Button != MouseButtons.Right);

            // The flag is false for a right click, so the forced check of the new primary goes
            // through.
            if (e.Button == MouseButtons.Right)
            {
                int itemIndex = this.IndexFromPoint(e.Location);
                if (itemIndex > -1)
                {
                    // Repaints the whole list so the old primary loses its marker and the new one
                    // gains it.
                    this.Invalidate();
                    mPrimaryProfileIndex = itemIndex;
                    SetItemChecked(itemIndex, true);
                }
            }
        }

        private void FocusOver(object sender, System.EventArgs e)
        {
            if (ItemUpdateEvent != null)
                ItemUpdateEvent(this, itemSelected);
        }

        protected override void OnDrawItem(System.Windows.Forms.DrawItemEventArgs e)
        {
            base.OnDrawItem(e);

            if (e.Index >= 0 && e.Index == mPrimaryProfileIndex)
            {

                // The icon is drawn 30 pixels and the label 100 pixels left of the item's right
                // edge.
                e.Graphics.DrawImage(mImgPrimary, e.Bounds.X + e.Bounds.Width - 30, e.Bounds.Y);

                // White text on the selection highlight, black otherwise.
                Brush textBrush = ((e.State & DrawItemState.Selected) == 0) ? Brushes.Black : Brushes.White;
                e.Graphics.DrawString(IniFolder.UIRes["ConnectionsForm"]["txtPrimary"].Value, e.Font, textBrush, e.Bounds.X + e.Bounds.Width - 100, e.Bounds.Y);
            }
        }

        private void EditableCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Setting NewValue back to CurrentValue cancels the toggle.
            if (ignoreCheck)
                e.NewValue = e.CurrentValue; // Ignore event
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
