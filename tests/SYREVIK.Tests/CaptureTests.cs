/*
 * Shows bitmaps in forms through Helpers, captures them with ScreenCapture and compares the
 * captured Mats with the bitmaps pixel by pixel. The cases cover a plain capture with and without
 * IsForceCapture, the corner search for a framed game area, a reduced capture, a bottom-edge scan
 * that finds nothing, the wait after a resize, and a pointer drop's client coordinates.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using OpenCvSharp;
using Xunit;

namespace SYREVIK.Tests
{
    public class CaptureTests
    {
        /// <summary>
        /// images.RGB holds B, G, R bytes per pixel; left and top shift into expected when the
        /// capture starts inside the window.
        /// </summary>
        static void AssertShows(Mat rgb, Bitmap expected, int left = 0, int top = 0)
        {
            var pixels = new Mat<Vec3b>(rgb).GetIndexer();
            for (int y = 0; y < rgb.Height; y++)
                for (int x = 0; x < rgb.Width; x++)
                {
                    Color c = expected.GetPixel(x + left, y + top);
                    Assert.Equal(new Vec3b(c.B, c.G, c.R), pixels[y, x]);
                }
        }

        static ScreenCapture Capture(Form form, CaptureConfig config, bool force)
        {
            var capture = new ScreenCapture();
            capture.SetWnd(form.Handle);
            capture.SetCaptureConfig(config);
            capture.IsForceCapture = force;
            Assert.True(capture.Capture());
            return capture;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CapturesTheWindowPixelByPixel(bool force)
        {
            Bitmap pattern = Helpers.Pattern(120, 90);
            using (Form form = Helpers.ShowBitmap(pattern))
            {
                var capture = Capture(form, new CaptureConfig { Width = 120, Height = 90 }, force);
                Assert.Equal(new System.Drawing.Point(40, 50), new System.Drawing.Point(capture.ScreenLeft, capture.ScreenTop));
                AssertShows(capture.images.RGB, pattern);
                Color c = pattern.GetPixel(7, 3);
                // R256 keeps the red value unchanged, while B is thresholded: blue 125 and above
                // gives 255, and 124 and below gives 0. At takes row 3, column 7, the pixel that
                // GetPixel(7, 3) reads.
                Assert.Equal((byte)c.R, capture.images.R256.At<byte>(3, 7));
                Assert.Equal((byte)(c.B > 124 ? 255 : 0), capture.images.B.At<byte>(3, 7));
                capture.Dispose();
            }
        }

        [Theory]
        [InlineData(BaseType.WebGameStanderd)]
        [InlineData(BaseType.WebGameStanderdBin)]
        public void CornerSearchFindsTheDrawnCorner(BaseType baseType)
        {
            // A dark page with the game area, framed in white, drawn from (30, 20).
            Bitmap page = new Bitmap(160, 120);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.FromArgb(60, 60, 60));
                g.DrawImageUnscaled(Helpers.Pattern(100, 80), 30, 20);
                // DrawRectangle covers x to x+width inclusive, so this frame spans 100 by 80
                // pixels from (30, 20), the size the config asks for.
                g.DrawRectangle(Pens.White, 30, 20, 99, 79);
            }
            using (Form form = Helpers.ShowBitmap(page))
            {
                // The search starts at (5, 40), in the dark margin left of the frame and within
                // its rows 20 to 99.
                var config = new CaptureConfig { baseType = baseType, Width = 100, Height = 80, searchStartX = 5, searchStartY = 40 };
                var capture = Capture(form, config, false);
                Assert.Equal(30, capture.TargetLeft);
                Assert.Equal(20, capture.TargetTop);
                AssertShows(capture.images.RGB, page, 30, 20);
            }
        }

        [Fact]
        public void AReducedCaptureIsTheWindowAtThatScale()
        {
            Bitmap page = new Bitmap(150, 110), half = new Bitmap(75, 55);
            using (Graphics g = Graphics.FromImage(page))
            using (Graphics h = Graphics.FromImage(half))
            {
                g.Clear(Color.Navy);
                g.FillRectangle(Brushes.Orange, 40, 20, 60, 50);
                h.Clear(Color.Navy);
                // half is the page at half scale: the orange rectangle at (40, 20), sized 60 by
                // 50, becomes one at (20, 10), sized 30 by 25.
                h.FillRectangle(Brushes.Orange, 20, 10, 30, 25);
            }
            using (Form form = Helpers.ShowBitmap(page))
            {
                // reduction 0.5 turns the 150 by 110 window into a 75 by 55 image.
                var capture = Capture(form, new CaptureConfig { Width = 150, Height = 110, reduction = 0.5 }, false);
                Assert.Equal(new OpenCvSharp.Size(75, 55), capture.images.RGB.Size());
                AssertShows(capture.images.RGB, half);
            }
        }

        [Fact]
        public void AParallelScanThatFindsNoBottomEdgeKeepsTheCorner()
        {
            Bitmap plain = new Bitmap(100, 80);
            using (Graphics g = Graphics.FromImage(plain))
                g.Clear(Color.Teal);
            using (Form form = Helpers.ShowBitmap(plain))
            {
                var capture = new ScreenCapture();
                capture.SetWnd(form.Handle);
                capture.SetCaptureConfig(new CaptureConfig { baseType = BaseType.WebBottomLeft, Width = 100, Height = 80 });
                // An all-teal window has no edge to find, so TargetTop stays 0 and the whole
                // window is captured.
                capture.CaptureScan();
                Assert.Equal(0, capture.TargetTop);
                AssertShows(capture.images.RGB, plain);
            }
        }

        [Fact]
        public void AResizeSettlesBeforeTheImagesAreRebuilt()
        {
            using (Form form = Helpers.ShowBitmap(Helpers.Pattern(120, 90)))
            {
                var capture = Capture(form, new CaptureConfig { Width = 100, Height = 80 }, false);
                Bitmap bigger = Helpers.Pattern(140, 100);
                bigger.SetPixel(0, 0, Color.White);
                form.BackgroundImage = bigger;
                form.ClientSize = bigger.Size;
                Helpers.Pump();
                Mat before = capture.images.RGB;
                // Right after the size change, Capture returns false, and again on the next call;
                // only after a wait of over a second does it succeed.
                Assert.False(capture.Capture());
                Assert.False(capture.Capture());
                Thread.Sleep(1100);
                Assert.True(capture.Capture());
                // The images are replaced rather than resized in place, so the Mat read before is
                // not the new one.
                Assert.NotSame(before, capture.images.RGB);
                AssertShows(capture.images.RGB, bigger);
            }
        }

        [Fact]
        public void PointerDropIsRelativeToTheChildsOffset()
        {
            using (Form form = Helpers.ShowBitmap(Helpers.Pattern(200, 150)))
            {
                Panel child = new Panel { Location = new System.Drawing.Point(30, 40), Size = new System.Drawing.Size(80, 60) };
                form.Controls.Add(child);
                Helpers.Pump();
                // The point (100, 50) is relative to the form; minus the child's location (30,
                // 40), it becomes (70, 10) inside the child.
                var drop = new PointerDropEventArgs(child.Handle, form.Handle, 100, 50);
                Assert.Equal(70, drop.clientX);
                Assert.Equal(10, drop.clientY);
            }
        }
    }
}
