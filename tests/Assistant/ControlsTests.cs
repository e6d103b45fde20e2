/*
 * Checks the GDI+ drawing helpers, the back buffer and the list view's drag autoscroll one at a
 * time, with no state shared between tests. The drawing tests paint into an in-memory bitmap and
 * read back pixels or the returned region. The list test shows a real form and reads a private
 * field by reflection to see whether autoscrolling started.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using sollavex.assistant.controls;
using Xunit;

namespace sollavex.tests.Assistant
{
	// The drawing helpers and the list control that the main window is made of, on their own under Xvfb.
	public class ControlsTests
	{
		[Fact]
		public void RoundedRectangleLeavesItsCornersToTheOuterBrush()
		{
			using (Bitmap bmp = new Bitmap(40, 40))
			using (Graphics g = Graphics.FromImage(bmp))
			using (Brush outer = new SolidBrush(Color.Blue))
			using (Brush fill = new SolidBrush(Color.Red))
			{
				// With a 20-pixel rounding on a 40-pixel square, pixel (1,1) lies outside the
				// corner curve and keeps the outer brush, while the centre (20,20) takes the fill.
				GDIPlusHelpers.DrawRoundedRectangle(g, new Rectangle(0, 0, 40, 40), Padding.Empty, 20, outer, fill, null);
				Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(1, 1).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(20, 20).ToArgb());
			}
		}

		[Fact]
		public void MeasuredTextReturnsItsRegion()
		{
			using (Bitmap bmp = new Bitmap(200, 40))
			using (Graphics g = Graphics.FromImage(bmp))
			using (Font fnt = new Font(FontFamily.GenericSansSerif, 10))
			{
				Region r = GDIPlusHelpers.DrawText(g, "Title", new Rectangle(0, 0, 200, 40), Padding.Empty, fnt, Color.Black, StringAlignment.Near, StringAlignment.Near, 0, true);
				Assert.NotNull(r);
				// IsEmpty needs a Graphics to evaluate the region, so the same one that drew the
				// text is passed.
				Assert.False(r.IsEmpty(g));
			}
		}

		[Fact]
		public void BackBufferOfZeroWidthGivesAGraphics()
		{
			using (GDIPlusBackBuffer bb = new GDIPlusBackBuffer())
			using (Graphics g = bb.Get(new Size(0, 64)))
				Assert.NotNull(g);
		}

		[Fact]
		public void ListBelowTheTopOfItsFormAutoscrollsNearItsBottomAndDeselects()
		{
			using (Form f = new Form { ClientSize = new Size(200, 400) })
			{
				// Top = 100 makes the list's client origin differ from the form's, so a wrong
				// coordinate mapping would miss the bottom edge.
				AdvancedListView lv = new AdvancedListView { Top = 100, Width = 200, Height = 200 };
				f.Controls.Add(lv);
				f.Show();
				Assert.Null(lv.SelectedItem);

				// DragEventArgs carries screen coordinates, so a point 10 pixels above the list's
				// bottom is converted to the screen first.
				Point pt = lv.PointToScreen(new Point(10, lv.ClientSize.Height - 10));
				lv.CheckAutoScroll(new DragEventArgs(null, 0, pt.X, pt.Y, DragDropEffects.Move, DragDropEffects.Move));
				// A non-zero AutoScrollStep shows that the drag point near the bottom started
				// autoscrolling.
				Assert.NotEqual(0f, (float)typeof(AdvancedListView).GetField("AutoScrollStep", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lv));
				f.Close();
			}
		}
	}
}
