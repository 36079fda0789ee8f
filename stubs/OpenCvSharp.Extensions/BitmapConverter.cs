// Stand-in for OpenCvSharp.Extensions.BitmapConverter, whose package (OpenCvSharp4.Extensions)
// no registry here serves. Only ToMat(Bitmap) is here, the one call ScreenCapture makes: it
// copies the Bitmap's pixels into an 8-bit three-channel Mat in OpenCV's B, G, R order, which is
// how ScreenCapture's corner search and ParseImageSet read the frame.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        public static Mat ToMat(this Bitmap src)
        {
            int w = src.Width, h = src.Height;
            var dst = new Mat(h, w, MatType.CV_8UC3);
            // Format32bppArgb rows hold B, G, R, A bytes; the alpha byte is dropped.
            BitmapData data = src.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                byte[] argb = new byte[w * 4];
                byte[] bgr = new byte[w * 3];
                for (int y = 0; y < h; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, argb, 0, argb.Length);
                    for (int x = 0; x < w; x++)
                    {
                        bgr[x * 3] = argb[x * 4];
                        bgr[x * 3 + 1] = argb[x * 4 + 1];
                        bgr[x * 3 + 2] = argb[x * 4 + 2];
                    }
                    Marshal.Copy(bgr, 0, dst.Ptr(y), bgr.Length);
                }
            }
            finally
            {
                src.UnlockBits(data);
            }
            return dst;
        }
    }
}
