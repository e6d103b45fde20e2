using System.Drawing;
using System.Drawing.Imaging;

namespace sollavex.assistant.controls
{
    public static class ImageHelper
    {
        /// <summary>
        /// Grey copy of the image whose opacity is scaled by falpha (0..1).
        /// </summary>
        public static Image GrayScale(Bitmap bmp, float falpha)
        {
            return Apply(bmp, new ColorMatrix(new float[][] {
                new float[] { .3f, .3f, .3f, 0, 0 },
                new float[] { .59f, .59f, .59f, 0, 0 },
                new float[] { .11f, .11f, .11f, 0, 0 },
                new float[] { 0, 0, 0, falpha, 0 },
                new float[] { 0, 0, 0, 0, 1 } }));
        }

        /// <summary>
        /// Copy of the image blended with the colour as far as the colour's alpha goes.
        /// </summary>
        public static Image Tint(Bitmap bmp, Color col)
        {
            float a = col.A / 255f, k = 1 - a;
            return Apply(bmp, new ColorMatrix(new float[][] {
                new float[] { k, 0, 0, 0, 0 },
                new float[] { 0, k, 0, 0, 0 },
                new float[] { 0, 0, k, 0, 0 },
                new float[] { 0, 0, 0, 1, 0 },
                new float[] { a * col.R / 255f, a * col.G / 255f, a * col.B / 255f, 0, 1 } }));
        }

        private static Image Apply(Bitmap bmp, ColorMatrix cm)
        {
            Bitmap res = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(res))
            using (ImageAttributes ia = new ImageAttributes())
            {
                ia.SetColorMatrix(cm);
                g.DrawImage(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, ia);
            }
            return res;
        }
    }
}
