/*
 * Tests vector convolution labelling and link counts on a synthetic vertical edge, a kernel window
 * run as a separate process, and VectorMatcher's choice of best match against a threshold.
 */
using System.Linq;
using OpenCvSharp;
using Xunit;

namespace SYREVIK.Tests
{
    public class VectorTests
    {
        /// <summary>
        /// Builds a square single-channel black image whose right half, columns size/2 onward, is
        /// white; for size 8 that is columns 4 to 7.
        /// </summary>
        static Mat VerticalEdge(int size)
        {
            Mat image = new Mat(size, size, MatType.CV_8UC1, Scalar.Black);
            image[new Rect(size / 2, 0, size - size / 2, size)].SetTo(Scalar.White);
            return image;
        }

        [Theory]
        [InlineData(8)]
        [InlineData(10)]
        public void ConvolutionLabelsInnerPixelsAndCountsPairs(int size)
        {
            var vc = new VectorConvolution(VerticalEdge(size), size);
            string labels = vc.ToString();
            // Labels cover only the inner pixels, one character each, so the string is m by m in
            // row-major order.
            int m = size - 2;

            // Every row of a vertical edge is labelled alike: flat on both sides, a column line
            // (type 2) beside the edge.
            string[] rows = Enumerable.Range(0, m).Select(r => labels.Substring(r * m, m)).ToArray();
            Assert.All(rows, r => Assert.Equal(rows[0], r));
            // For size 8, m is 6 and the expected row is 002200: inner columns 2 and 3, image
            // columns 3 and 4, lie on either side of the edge.
            Assert.Equal(new string('0', size / 2 - 2) + "22" + new string('0', m - size / 2), rows[0]);
            // For m = 6 the expected total is 4·6·5 + 4·5·5 = 120 + 100 = 220.
            Assert.Equal(4 * m * (m - 1) + 4 * (m - 1) * (m - 1), vc.linkTotal.Cast<int>().Sum());
            // For m = 6 the entry at [2,2] should be 8·5 + 2·6 = 52.
            Assert.Equal(8 * (m - 1) + 2 * m, vc.linkTotal[2, 2]);
        }

        [Fact]
        public void ShowKernelImageOpensItsWindow()
        {
            var window = Helpers.Mono(System.IO.Path.Combine(Helpers.Output, "KernelWindow.exe"), Helpers.Output);
            // Standard output is read to the end before waiting, so the child cannot stall on a
            // full pipe; the wait then allows 30 seconds.
            string shown = window.StandardOutput.ReadToEnd();
            Assert.True(window.WaitForExit(30000));
            Assert.Equal("240x240 1", shown.Trim());
        }

        [Fact]
        public void MatcherFindsTheBestVectorAboveTheThreshold()
        {
            var matcher = new VectorMatcher();
            // With nothing added, the result's name is null, unlike the empty name returned when
            // stored vectors miss the threshold.
            Assert.Null(matcher.match("abcd").name);
            matcher.Add(new VectorData("first", "abce"));
            matcher.Add(new VectorData("second", "cdab"));

            VectorMatch best = matcher.match("abcd", 0.5);
            Assert.Equal("second", best.name);
            Assert.Equal(1.0, best.rate);
            Assert.Equal("", matcher.match("zzzz", 0.5).name);
            // A threshold of 1.0 rejects even a rate of 1.0, so the rate must exceed the
            // threshold.
            Assert.Equal("", matcher.match("abcd", 1.0).name);
        }
    }
}
