/*
 * Exercises MatchManager's template matching on frames built by Images. Templates are registered
 * with AddImage under a parent id with a priority and a required rate. Match starts at the root,
 * rates the children of the current node a priority group at a time against the parsed frame, and
 * records the chain of hits in matchResult. MatchPathMap turns that chain into a dotted path,
 * using ids built from a saved template XML. Further tests cover the gauge evaluation types,
 * colour averaging, listing every matching place and the rejection of ClipRLine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OpenCvSharp;
using Xunit;

namespace SYREVIK.Tests
{
    /// <summary>
    /// The values match the ids given to AddImage, so GetMatchPath&lt;Scene&gt; can name ids 2 and
    /// 3 as "top" and "dialog".
    /// </summary>
    public enum Scene { root = 1, top = 2, dialog = 3, other = 4 }

    public class MatchTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test has its own folder; the two sprites
        /// differ in size and seed so spriteB does not match where spriteA was put.
        /// </summary>
        readonly string dir = Helpers.TempDir();
        readonly Mat spriteA = Images.Sprite(20, 16, 13);
        readonly Mat spriteB = Images.Sprite(18, 14, 29);

        /// <summary>
        /// Builds the id map from the XML after a save and reload, so BuildId sees deserialized
        /// data; scene.root appears only as a parent and is still expected to get id 1.
        /// </summary>
        static MatchPathMap PathMap(string dir)
        {
            TemplateXml xml = new TemplateXml();
            xml.list.Add(new ClipSource { id = "scene.top", parentid = "scene.root" });
            xml.list.Add(new ClipSource { id = "scene.dialog", parentid = "scene.top" });
            xml.list.Add(new ClipSource { id = "scene.other", parentid = "scene.root" });
            string path = Path.Combine(dir, "template.xml");
            Misc.SaveXml(path, xml);
            MatchPathMap map = new MatchPathMap();
            map.BuildId(Misc.LoadXml<TemplateXml>(path));
            return map;
        }

        [Fact]
        public void MatchWalksTheTreeAndNamesTheChain()
        {
            Mat resourceSprite;
            // sprite.png is an embedded resource; the same name is later given to AddImage, which
            // is expected to load it from the assembly set by SetRecourceOwnerAssembly.
            using (Stream stream = typeof(MatchTests).Assembly.GetManifestResourceStream("sprite.png"))
                resourceSprite = Mat.FromStream(stream, ImreadModes.Grayscale);
            Mat frame = Images.Frame();
            Images.Put(frame, spriteA, 30, 40);
            Images.Put(frame, resourceSprite, 120, 90);
            MatchPathMap map = PathMap(dir);
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { "scene.root", "scene.top", "scene.dialog", "scene.other" }.Select(n => map.IdMap[n]));

            using (var manager = new MatchManager<Scene>())
            {
                manager.SetRecourceOwnerAssembly(typeof(MatchTests).Assembly);
                manager.SetRootId(Scene.root);
                string a = Images.Save(dir, "a.png", spriteA), b = Images.Save(dir, "b.png", spriteB);
                // Arguments are parent, id, evaluation type, image, source type, x, y, priority
                // and required rate; id 4 looks for spriteB where spriteA lies, so it is expected
                // to fall below 0.9 while id 2 is the hit.
                manager.AddImage(1, 4, ClipEvalType.ClipImage, b, SourceImageType.GRAY, 30, 40, 1, 0.9);
                manager.AddImage(1, 2, ClipEvalType.ClipImage, a, SourceImageType.GRAY, 30, 40, 1, 0.9);
                manager.AddImage(2, 3, ClipEvalType.ClipImage, "sprite.png", SourceImageType.GRAY, 120, 90, 1, 0.9);

                // Two hits are expected: top under the root, then dialog under top.
                Assert.Equal(2, manager.Match(Images.Parse(frame)));

                Assert.Equal(new[] { 2, 3 }, manager.matchResult.Select(m => m.id));
                Assert.True(manager.GetMatchImage(3).matchRate > 0.99);
                Assert.True(manager.GetMatchImage(4).matchRate < 0.9);
                // The map form is expected to name the root before the hits, while the generic
                // form prefixes the given name to the hits' Scene names.
                Assert.Equal("root.top.dialog", map.GetMatchPath(manager.matchResult, 1));
                Assert.Equal("scene.top.dialog", MatchPathMap.GetMatchPath<Scene>(manager.matchResult, "scene"));
            }
        }

        [Fact]
        public void RatingFollowsPriorityAndRequire()
        {
            Mat frame = Images.Frame();
            Images.Put(frame, spriteA, 30, 40);
            Mat near = spriteA.Clone();
            // Whitening a 2×2 corner lowers the score just enough to sit between 0.9 and
            // REQUIRE_RATE, which the next line checks.
            near[new Rect(0, 0, 2, 2)].SetTo(new Scalar(255));
            double nearRate = MiscCv.MatchImage(near, spriteA);
            Assert.InRange(nearRate, 0.9, MatchImage.REQUIRE_RATE);
            string a = Images.Save(dir, "a.png", spriteA), n = Images.Save(dir, "near.png", near), b = Images.Save(dir, "b.png", spriteB);

            using (var manager = new MatchManager<int>())
            {
                // Six templates at one spot with priorities 0, 1, 1, 2, 3 and 10: ids 1, 3 and 6
                // are exact, id 2 is the near copy, id 4 is spriteB and id 5 has require 0.
                manager.AddImage(0, 1, ClipEvalType.ClipImage, a, SourceImageType.GRAY, 30, 40, 0, 0.9);
                manager.AddImage(0, 2, ClipEvalType.ClipImage, n, SourceImageType.GRAY, 30, 40, 1, 0.9);
                manager.AddImage(0, 3, ClipEvalType.ClipImage, a, SourceImageType.GRAY, 30, 40, 2, 0.9);
                manager.AddImage(0, 4, ClipEvalType.ClipImage, b, SourceImageType.GRAY, 30, 40, 1, 0.9);
                manager.AddImage(0, 5, ClipEvalType.ClipImage, n, SourceImageType.GRAY, 30, 40, 3, 0);
                manager.AddImage(0, 6, ClipEvalType.ClipImage, a, SourceImageType.GRAY, 30, 40, 10, 0.9);
                manager.Match(Images.Parse(frame));
                var node = new Func<int, MatchImage>(id => manager.GetMatchImage(id));

                // Priority 0 is rated but never the hit; group 1's hit ends the walk before group 2.
                Assert.Equal(new[] { 2 }, manager.matchResult.Select(m => m.id));
                Assert.True(node(1).matchRate > 0.99);
                // Ids 3 and 6 are never rated, because the walk stops at group 1's hit, so their
                // rates stay 0.
                Assert.Equal(0, node(3).matchRate);
                Assert.Equal(0, node(6).matchRate);
                // A failing group hands on to the next one.
                Assert.Same(node(3), manager.rating(new List<MatchImage> { node(4), node(3) }));
                // require 0 falls back to REQUIRE_RATE, which the near template misses.
                Assert.Null(manager.rating(node(5)));
                Assert.Same(node(2), manager.rating(node(2)));
                // Priority 10 and above is never picked up by the walk.
                manager.imageSet.Remove(2);
                manager.imageSet.Remove(3);
                manager.imageSet.Remove(5);
                Assert.Equal(0, manager.Match(Images.Parse(frame)));
            }
        }

        [Fact]
        public void GaugesGiveTheirFillAndABinaryScore()
        {
            // A 37-pixel white run along row 100 from x = 20, and a 24-pixel run down column 150
            // from y = 20.
            Mat gray = new Mat(150, 200, MatType.CV_8UC1, Scalar.Black);
            gray[new Rect(20, 100, 37, 1)].SetTo(new Scalar(255));
            gray[new Rect(150, 20, 1, 24)].SetTo(new Scalar(255));
            // The row area is 50 wide: 37 white pixels give 37 × 100 / 50 = 74, and cases reading
            // from the other end count the 13 dark pixels, 26. The 40-high column gives 24 → 60
            // and 16 → 40.
            var row = new System.Drawing.Rectangle(20, 100, 50, 1);
            var column = new System.Drawing.Rectangle(150, 20, 1, 40);
            var cases = new[] {
                // evaltype, area, fill along the walked axis in percent, pixel count
                Tuple.Create(ClipEvalType.ClipXRight, row, 74, 37),
                Tuple.Create(ClipEvalType.ClipEvalSimple, row, 74, 37),
                Tuple.Create(ClipEvalType.ClipXLeft, row, 0, 0),
                Tuple.Create(ClipEvalType.ClipYBottom, row, 26, 13),
                Tuple.Create(ClipEvalType.ClipYTop, row, 0, 0),
                Tuple.Create(ClipEvalType.ClipYLeft, column, 60, 24),
                Tuple.Create(ClipEvalType.ClipYRight, column, 0, 0),
                Tuple.Create(ClipEvalType.ClipXBottom, column, 40, 16),
                Tuple.Create(ClipEvalType.ClipXTop, column, 0, 0),
            };
            using (var manager = new MatchManager<int>())
            {
                for (int i = 0; i < cases.Length; i++)
                    manager.AddImage(0, i + 1, cases[i].Item1, "absent.png", SourceImageType.BINARY, cases[i].Item2, 1, 0.5);
                manager.Match(Images.Parse(gray.CvtColor(ColorConversionCodes.GRAY2BGR)));
                for (int i = 0; i < cases.Length; i++)
                {
                    MatchImage node = manager.GetMatchImage(i + 1);
                    // Each node is rated here because Match stops at its first hit and leaves the
                    // rest unrated.
                    manager.rating(node);
                    // For a row the percentage is expected in matchX and the pixel count in
                    // matchY; for a column the two swap.
                    bool walksX = cases[i].Item2.Width > 1;
                    Assert.Equal(cases[i].Item3, walksX ? node.matchX : node.matchY);
                    Assert.Equal(cases[i].Item4, walksX ? node.matchY : node.matchX);
                    // The score is binary: 1 when the fill reaches 50, matching the required 0.5,
                    // else 0; so 74 and 60 give 1, and 26 and 40 give 0.
                    Assert.Equal(cases[i].Item3 >= 50 ? 1 : 0, node.matchRate);
                }
            }
        }

        [Fact]
        public void ClipColorAveragesGreyAndChannelRates()
        {
            Mat sprite = new Mat(14, 16, MatType.CV_8UC3);
            // Three sprites with different seeds become the B, G and R planes, so every channel
            // differs from the others.
            Cv2.Merge(new[] { Images.Sprite(16, 14, 5), Images.Sprite(16, 14, 17), Images.Sprite(16, 14, 41) }, sprite);
            Mat frame = Images.Frame();
            Images.Put(frame, sprite, 60, 30);
            ParseImageSet images = Images.Parse(frame);
            var at = new Rect(60, 30, 16, 14);
            // The grey cut-out is saved as c.png and each channel as c_R, c_G and c_B; ClipColor
            // is expected to use these suffixed files alongside c.png.
            string c = Images.Save(dir, "c.png", images.GRAY[at]);
            Images.Save(dir, "c_R.png", images.R256[at]);
            Images.Save(dir, "c_G.png", images.G256[at]);
            Images.Save(dir, "c_B.png", images.B256[at]);

            using (var manager = new MatchManager<int>())
            {
                // The 100×80 search area at (40, 20) contains the sprite, which is expected to be
                // found at (60, 30).
                manager.AddImage(0, 7, ClipEvalType.ClipColor, c, SourceImageType.GRAY, new System.Drawing.Rectangle(40, 20, 100, 80), 1, 0.9);
                manager.Match(images);
                MatchImage node = manager.GetMatchImage(7);
                Assert.Same(node, manager.rating(node));
                Assert.Equal(60, node.matchX);
                Assert.Equal(30, node.matchY);
                double[] channels = new[] { SourceImageType.VideoR, SourceImageType.VideoG, SourceImageType.VideoB }
                    .Select(t => manager.GetExtraMatchImage(7, t).matchRate).ToArray();
                Assert.All(channels, r => Assert.True(r > 0.99));
                // The upper bound 1.0001 allows rounding just above 1 in the averaged rate.
                Assert.InRange(node.matchRate, 0.99, 1.0001);
            }
        }

        [Fact]
        public void AColourTemplateMatchesTheFrameItWasCutFrom()
        {
            Mat frame = Images.Frame();
            var at = new Rect(60, 30, 20, 16);
            // In BGR order Scalar(255, 0, 0) is blue, so the template is a blue block with a red
            // 8×8 square inside.
            frame[at].SetTo(new Scalar(255, 0, 0));
            frame[new Rect(66, 34, 8, 8)].SetTo(new Scalar(0, 0, 255));
            using (var manager = new MatchManager<int>())
            {
                // The template is saved in colour while the source type is GRAY; it is still
                // expected to match above 0.99.
                manager.AddImage(0, 1, ClipEvalType.ClipImage, Images.Save(dir, "colour.png", frame[at]), SourceImageType.GRAY, 60, 30, 1, 0.9);
                Assert.Equal(1, manager.Match(Images.Parse(frame)));
                Assert.True(manager.GetMatchImage(1).matchRate > 0.99);
            }
        }

        [Fact]
        public void GetMatchImageRateListsEveryPlaceAboveRequire()
        {
            Mat frame = Images.Frame();
            Images.Put(frame, spriteA, 30, 40);
            Images.Put(frame, spriteA, 100, 60);
            Images.Put(frame, spriteB, 60, 100);
            using (var manager = new MatchManager<int>())
            {
                manager.AddImage(0, 8, ClipEvalType.ClipImage, Images.Save(dir, "a.png", spriteA), SourceImageType.GRAY, new System.Drawing.Rectangle(10, 20, 180, 120), 1, 0.9);
                // images is set directly instead of through Match, since GetMatchImageRate reads
                // the parsed frame from it.
                manager.images = Images.Parse(frame);

                List<Point> points = manager.GetMatchImageRate(manager.GetMatchImage(8));

                // Points within 5 pixels are merged, so the two spriteA placements become two
                // points and spriteB's place is absent.
                List<Point> groups = MiscCv.PtGroupUp(points, 5);
                Assert.Equal(new[] { new Point(30, 40), new Point(100, 60) }, groups.OrderBy(p => p.X));
                // The first point listed must be one of the group points.
                Assert.Contains(points[0], groups);
            }
        }

        [Fact]
        public void AddImageRejectsClipRLine()
        {
            using (var manager = new MatchManager<int>())
            {
                string a = Images.Save(dir, "a.png", spriteA);
                // ClipRLine must throw ArgumentException and leave id 9 unregistered.
                Assert.Throws<ArgumentException>(() => manager.AddImage(0, 9, ClipEvalType.ClipRLine, a, SourceImageType.GRAY, 0, 0, 1, 0.9));
                Assert.Null(manager.GetMatchImage(9));
            }
        }
    }
}
