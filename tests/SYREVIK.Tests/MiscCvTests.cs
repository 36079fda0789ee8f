/*
 * Tests the MiscCv helpers. These read digits by comparing image cells with a strip of digit
 * glyphs, including a variant that reads only grey pixels, and parse the text read into a number.
 * They also score templates with and without a mask, score an edge, search an area, grow a mask
 * and check rectangle bounds. Strip and Number build the glyph strip and numbers copied from it,
 * so each digit in a test image is pixel-identical to its strip cell.
 */
using System;
using OpenCvSharp;
using Xunit;

namespace SYREVIK.Tests
{
    public class MiscCvTests
    {
        /// <summary>
        /// Each digit cell is 14 wide and 20 high; the strip stacks ten of them.
        /// </summary>
        const int W = 14, H = 20;

        /// <summary>Ten digit cells stacked top to bottom, white on black.</summary>
        static Mat Strip()
        {
            Mat strip = new Mat(H * 10, W, MatType.CV_8UC1, Scalar.Black);
            for (int j = 0; j < 10; j++)
                strip.PutText(j.ToString(), new Point(1, H * j + 16), HersheyFonts.HersheySimplex, 0.6, Scalar.White, 2);
            return strip;
        }

        static Mat Number(Mat strip, Mat background, int x, params int[] digits)
        {
            Mat image = background.Clone();
            for (int i = 0; i < digits.Length; i++)
            {
                Mat cell = strip[new Rect(0, H * digits[i], W, H)];
                Mat cellImage = image.Channels() == 3 ? cell.CvtColor(ColorConversionCodes.GRAY2BGR) : cell;
                // The cell is its own mask, so only glyph pixels are copied and the background
                // shows around them; digit i lands at x + 14 × i, row 5.
                cellImage.CopyTo(image[new Rect(x + W * i, 5, W, H)], cell);
            }
            return image;
        }

        [Fact]
        public void ScanNumericReadsBothDirections()
        {
            Mat strip = Strip();
            Mat image = Number(strip, new Mat(40, 100, MatType.CV_8UC1, Scalar.Black), 10, 1, 2, 4);

            // Reading leftwards starts at the last cell, x = 10 + 2 × 14 = 38, and is still
            // expected to give the digits in left-to-right order.
            Assert.Equal("124", MiscCv.ScanNumeric(image, strip, 10, 5, 3, false));
            Assert.Equal("124", MiscCv.ScanNumeric(image, strip, 38, 5, 3, true));
            // A fourth cell past the digits holds no glyph and is expected to read as "_".
            Assert.Equal("124_", MiscCv.ScanNumeric(image, strip, 10, 5, 4, false));
            Assert.Equal(124, MiscCv.ParseNum("124_"));
        }

        [Fact]
        public void ScanNumericGFReadsOnlyGreyPixels()
        {
            Mat strip = Strip().CvtColor(ColorConversionCodes.GRAY2BGR);
            // The background is coloured, not grey, so only the white glyph pixels count; the
            // strip is converted to BGR to compare with the three-channel image.
            Mat image = Number(Strip(), new Mat(40, 100, MatType.CV_8UC3, new Scalar(200, 60, 10)), 10, 9, 0, 7);

            Assert.Equal("907", MiscCv.ScanNumericGF(image, image, strip, 10, 5, 3, false));
        }

        [Fact]
        public void ParseNumDropsUnreadDigits()
        {
            // "_" is skipped and the remaining digits are joined, so "1_4" gives 14 and all "_"
            // gives 0.
            Assert.Equal(14, MiscCv.ParseNum("1_4"));
            Assert.Equal(0, MiscCv.ParseNum("___"));
        }

        [Fact]
        public void MatchImageScoresSameSizedImages()
        {
            Mat sprite = Images.Sprite(20, 16, 13);
            Assert.True(MiscCv.MatchImage(sprite, sprite.Clone()) > 0.999);
            // Images differing by one row must throw ArgumentException.
            Assert.Throws<ArgumentException>(() => MiscCv.MatchImage(sprite, Images.Sprite(20, 15, 13)));

            // Outside the mask the source counts as black, so only the masked part must agree.
            Mat mask = new Mat(16, 20, MatType.CV_8UC1, Scalar.Black);
            mask[new Rect(0, 0, 10, 16)].SetTo(Scalar.White);
            Mat template = sprite.Clone();
            template[new Rect(10, 0, 10, 16)].SetTo(Scalar.Black);
            // Without the mask, the blacked-out right half disagrees; with the mask, only the left
            // 10 columns count.
            Assert.True(MiscCv.MatchImage(sprite, template) < 0.9);
            Assert.True(MiscCv.MatchImage(sprite, template, mask) > 0.999);
        }

        [Fact]
        public void MatchImage2ScoresAnEdgeAndNotAFlatImage()
        {
            Mat edge = new Mat(10, 10, MatType.CV_8UC1, Scalar.Black);
            edge[new Rect(5, 0, 5, 10)].SetTo(Scalar.White);
            Mat flat = new Mat(10, 10, MatType.CV_8UC1, new Scalar(90));

            Assert.Equal(1.0, MiscCv.MatchImage2(edge, edge.Clone(), 255));
            // Flipping around the Y axis mirrors the edge left to right, which must score 0, as
            // must a flat image with no edge.
            Assert.Equal(0.0, MiscCv.MatchImage2(edge, edge.Flip(FlipMode.Y), 255));
            Assert.Equal(0.0, MiscCv.MatchImage2(flat, flat.Clone(), 255));
        }

        [Fact]
        public void AreaSearchesFindTheGlyph()
        {
            Mat glyph = new Mat(8, 8, MatType.CV_8UC1, Scalar.Black);
            glyph.Line(new Point(0, 0), new Point(7, 7), Scalar.White);
            glyph.Line(new Point(0, 7), new Point(3, 4), Scalar.White);
            Mat image = new Mat(30, 40, MatType.CV_8UC1, Scalar.Black);
            glyph.CopyTo(image[new Rect(12, 7, 8, 8)]);

            // One score per template placement: (30 − 8 + 1) rows by (40 − 8 + 1) columns, 23 ×
            // 33, as 64-bit floats.
            Mat result = new Mat(30 - 8 + 1, 40 - 8 + 1, MatType.CV_64FC1, Scalar.Black);
            MiscCv.AreaMatchTemplate(image, glyph, result, new Mat(8, 8, MatType.CV_8UC1, Scalar.White));
            // The glyph was put at x = 12, y = 7, so row 7, column 12 is an exact match and one
            // column to the left is not.
            Assert.Equal(1.0, result.At<double>(7, 12));
            Assert.True(result.At<double>(7, 11) < 1.0);

            int x = 0, y = 0;
            Assert.True(MiscCv.MatchImageArea(image, glyph, ref x, ref y) > 0.999);
            Assert.Equal(new Point(12, 7), new Point(x, y));
        }

        [Fact]
        public void BuildmaskGrowsEachPixelByOne()
        {
            Mat image = new Mat(10, 10, MatType.CV_8UC1, Scalar.Black);
            image.Set<byte>(5, 5, 1);
            image.Set<byte>(0, 9, 200);
            Mat mask = MiscCv.buildmask(image);
            // The interior pixel grows to a 3×3 block of 9, while the corner pixel at row 0,
            // column 9 keeps only 2×2 = 4 inside the image, 13 in all; row 3, column 5 is two rows
            // away and stays 0.
            Assert.Equal(9 + 4, mask.CountNonZero());
            Assert.Equal(255, mask.At<byte>(4, 6));
            Assert.Equal(255, mask.At<byte>(1, 8));
            Assert.Equal(0, mask.At<byte>(3, 5));
        }

        [Fact]
        public void RectChecksKeepTheirEdges()
        {
            Mat image = new Mat(50, 100, MatType.CV_8UC1);
            // The image is 100 wide: x 90 plus width 10 reaches 100 and is refused, width 9
            // passes; 40 plus height 10 reaches 50 and is refused, and so are a negative x and a
            // zero width.
            Assert.False(MiscCv.isSafeRect(image, 90, 0, 10, 10));
            Assert.True(MiscCv.isSafeRect(image, 90, 0, 9, 10));
            Assert.False(MiscCv.isSafeRect(image, 0, 40, 9, 10));
            Assert.False(MiscCv.isSafeRect(image, -1, 0, 9, 10));
            Assert.False(MiscCv.isSafeRect(image, 0, 0, 0, 10));
            // A 5-wide rectangle at 10 covers 10..14; 15 lies outside, so the far edge is
            // excluded.
            Assert.True(MiscCv.PtInRect(new Rect(10, 10, 5, 5), 10, 14));
            Assert.False(MiscCv.PtInRect(new Rect(10, 10, 5, 5), 15, 10));
        }
    }
}
