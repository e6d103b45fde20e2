using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace sollavex.assistant.controls
{
    /// <summary>
    /// A control that takes drag and drop passed on from another control.
    /// </summary>
    public interface IDragControl
    {
        void DoIDCDragOver(object sender, DragEventArgs drargs);
        void DoIDCDragDrop(object sender, DragEventArgs drargs);
    }

    /// <summary>
    /// Marks the project's own plain panels (round border parents paint their corners through).
    /// </summary>
    public interface IOPPanel
    {
    }

    public enum AdvancedToolBarButtonStates
    {
        Normal,
        Hover,
        Pushed
    }

    public static class ControlDrawingParameters
    {
        public static SmoothingMode SmoothingMode = SmoothingMode.AntiAlias;
        public static InterpolationMode InterpolationMode = InterpolationMode.HighQualityBicubic;
        public static TextRenderingHint TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
    }
}
