/*
 * Checks Utils.buildHash and buildHash256: a string's hash is fixed, image hashes follow pixel
 * content, and the overloads taking a rectangle hash just that region.
 */
using OpenCvSharp;
using Xunit;

namespace SYREVIK.Tests
{
    public class HashTests
    {
        [Fact]
        public void StringHashIsTheKeyedDigestInBase32()
        {
            Assert.Equal("5NYQTXDHZRGZFVBA4LZJRBXCEROA5FSG", Utils.buildHash("abc"));
            Assert.NotEqual(Utils.buildHash("abc"), Utils.buildHash("abd"));
        }

        [Fact]
        public void BinaryImageHashFollowsItsPixels()
        {
            Mat glyph = new Mat(16, 16, MatType.CV_8UC1, Scalar.Black);
            glyph.Circle(new Point(8, 8), 5, Scalar.White);
            string hash = Utils.buildHash(glyph);
            // A clone hashes the same; turning the corner (0, 0), outside the circle around (8,
            // 8), white must change the hash.
            Assert.Equal(hash, Utils.buildHash(glyph.Clone()));
            glyph.Set<byte>(0, 0, 255);
            Assert.NotEqual(hash, Utils.buildHash(glyph));
        }

        [Fact]
        public void RegionHashesCoverTheNamedRect()
        {
            Mat image = Images.Sprite(80, 70, 3);
            var region = new Rect(10, 20, 30, 40);
            Assert.Equal(Utils.buildHash(image[region].Clone()), Utils.buildHash(image, 10, 20, 30, 40));
            Assert.Equal(Utils.buildHash256(image[region].Clone()), Utils.buildHash256(image, 10, 20, 30, 40));

            string inside = Utils.buildHash256(image, 10, 20, 30, 40);
            // Rect(10, 20, 30, 40) spans columns 10 to 39 and rows 20 to 59, so a change at row 0,
            // column 0 leaves the hash unchanged, while one at row 59, column 39 changes it.
            image.Set<byte>(0, 0, 0);
            Assert.Equal(inside, Utils.buildHash256(image, 10, 20, 30, 40));
            image.Set<byte>(59, 39, 0);
            Assert.NotEqual(inside, Utils.buildHash256(image, 10, 20, 30, 40));
        }

        [Fact]
        public void WholeImageHash256ReadsEveryPixelOnce()
        {
            Mat image = Images.Sprite(4, 3, 10);
            string hash = Utils.buildHash256(image);
            Mat wider = Images.Sprite(6, 3, 10);
            Assert.Equal(hash, Utils.buildHash256(wider[new Rect(0, 0, 4, 3)].Clone()));
            // Row 2, column 3 is the last pixel of the 4 by 3 image.
            image.Set<byte>(2, 3, 1);
            Assert.NotEqual(hash, Utils.buildHash256(image));
        }
    }
}
