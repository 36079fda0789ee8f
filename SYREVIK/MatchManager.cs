/*
 * Works out which screen state a captured frame shows by walking a tree of template images.
 * MatchImage holds one grayscale template, loaded from a disk file or an embedded resource,
 * together with where and how it is scored. MatchManager registers templates by integer id, and
 * their parent ids form the tree. Match starts at the root id and scores that node's children with
 * rating. It keeps the best hit, then moves down into that hit's children until nothing matches or
 * no children remain, recording the path in matchResult. MatchPathMap turns that recorded path
 * into a dotted string of node names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

// OpenCvSharp
using OpenCvSharp;

namespace SYREVIK
{
    /// <summary>
    /// Fixed templates are scored at one placement whose size is the template's own; Area nodes
    /// carry an explicit rectangle to search.
    /// </summary>
    public enum MatchType
    {
        Fixed = 1,
        Area = 2,
    }

    // 評価方法
    public enum ClipEvalType
    {
        ClipImage = 1,                              // 画像の一致率
        ClipEvalSimple = 2,                         // ClipXRight と同じゲージ評価
        ClipXLeft = 3,                              // ゲージ: 黒が左から
        ClipXRight = 4,                             // ゲージ: 白が左から
        ClipYBottom = 5,                            // ゲージ: 黒が右から
        ClipYTop = 6,                               // ゲージ: 白が右から
        ClipYLeft = 7,                              // ゲージ: 白が上から
        ClipYRight = 8,                             // ゲージ: 黒が上から
        ClipXBottom = 9,                            // ゲージ: 黒が下から
        ClipXTop = 10,                              // ゲージ: 白が下から
        /// <summary>
        /// Only the rectangle overload of AddImage accepts this type; the point overload throws for
        /// it.
        /// </summary>
        ClipRLine = 11,                             // 範囲内の位置探索
        /// <summary>
        /// Registering this type also loads three channel templates, and a hit needs all four
        /// scores to pass.
        /// </summary>
        ClipColor = 12,                             // グレーとR,G,Bの一致率
    }

    /// <summary>
    /// Owns its Mat objects, so Dispose releases the template and mask; the matchRate, matchX and
    /// matchY fields are outputs that each scoring pass overwrites.
    /// </summary>
    public class MatchImage : IDisposable
    {
        /// <summary>
        /// Default threshold; rating also falls back to it when require is 0.
        /// </summary>
        public const double REQUIRE_RATE = 0.97;

        public Mat image;                           // マッチングに使用する比較用画像
        public Mat mask;                            // マッチング時に除外する部分のマスク画像
        public ClipEvalType evaltype;               // マッチング方法
        public MatchType type;                      // MatchType.Fixed  固定位置
        public SourceImageType target;              // マッチング対象の画面画像
        public double matchRate;                    // マッチング率
        public Int32 id;                            // MatchImage のID
        public Int32 parentid;                      // 親MatchImage のID
        public Rect area;                           // マッチング範囲
        public Int32 matchX, matchY;                // MatchType.Area　でマッチしたマッチング位置
        public Int32 priority;                      // そのノードの優先度
        public double require;                      // マッチング率要件 （規定値 = REQUIRE_RATE）
        public string name;                         // 比較画像のファイル名

        // リソースファイルを取得するアセンブリを指定
        static Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
        /// <summary>
        /// The assembly field is static, so this changes where every MatchImage loaded afterwards
        /// takes its resources from, in any manager.
        /// </summary>
        public static void SetRecourceOwnerAssembly(Assembly asm)
        {
            assembly = asm;
        }

        public bool IsMatched()
        {
            // Uses >=, while rating picks a node only when its rate is strictly above the
            // threshold, so a rate exactly equal to require passes here but is not chosen there.
            return matchRate >= require;
        }

        public void loadImage(string rcname)
        {
            // A path that exists on disk wins; any other string is looked up as a manifest
            // resource name.
            if (System.IO.File.Exists(rcname))
            {
                loadImageFile(rcname);
            }
            else
            {
                loadImageResource(rcname);
            }
        }

        public void loadImageFile(string rcname)
        {
            // On failure the error is only written to the console and nothing is rethrown, so
            // callers cannot assume image was replaced.
            try
            {
                // ファイルから直接読み込みます
                using (Mat loader = new Mat(rcname, ImreadModes.Color))
                {
                    // The old template is released before the new one is assigned, so reloading
                    // does not leave the earlier Mat unreleased.
                    Misc.Dispose(image);

                    if (loader.Channels() == 1)
                    {
                        // 1チャネルの場合はそのままコピーする
                        image = new Mat(new Size(loader.Width, loader.Height), MatType.CV_8UC1);
                        loader.CopyTo(image);
                    }
                    else
                    {
                        // Multi-channel input is reduced to one gray channel here.
                        image = loader.CvtColor(ColorConversionCodes.BGR2GRAY, 0); // グレースケールに変換する
                    }

                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Exception = {e.Message}\r\n{e.StackTrace}");
            }
        }

        public void loadImageResource(string rcname)
        {
            try
            {
                // ストリームを取得
                using Stream stream = assembly.GetManifestResourceStream(rcname);

                // ImreadModes.Unchanged keeps the resource's own channel count, so a gray resource
                // takes the copy branch and a colour one is converted.
                using (Mat loader = Mat.FromStream(stream, ImreadModes.Unchanged))
                {
                    stream.Dispose();
                    Misc.Dispose(image);

                    if (loader.Channels() == 1)
                    {
                        // 1チャネルの場合はそのままコピーする
                        image = new Mat(new Size(loader.Width, loader.Height), MatType.CV_8UC1);
                        loader.CopyTo(image);
                    }
                    else
                    {
                        image = loader.CvtColor(ColorConversionCodes.BGR2GRAY, 0); // グレースケールに変換する
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Exception = {e.Message}\r\n{e.StackTrace}");
            }
        }

        /// <summary>
        /// Fixed node placed at (x, y) with the template's width and height, so the template must
        /// be loaded before area is sized, since the size is read from image.
        /// </summary>
        public MatchImage(Int32 id, Int32 parentid, ClipEvalType evaltype, string resource, SourceImageType target, Int32 x, Int32 y, Int32 priority, double require = REQUIRE_RATE)
        {
            // reset clears ids, results and area before the arguments are applied, so its default
            // target of Video is replaced below.
            reset();

            this.evaltype = evaltype;
            type = MatchType.Fixed;
            this.id = id;
            this.parentid = parentid;
            this.target = target;
            this.priority = priority;
            this.require = require;

            loadImage(resource);

            // クリップ画像なので area に自分の位置を参考にマッチングすると都合がよい。
            area.Left = x;
            area.Top = y;
            area.Width = image.Width;
            area.Height = image.Height;
        }

        /// <summary>
        /// Area node: the rectangle is given explicitly and need not match the template size; a
        /// zero width or height makes ClipRLine and ClipColor search the whole frame.
        /// </summary>
        public MatchImage(Int32 id, Int32 parentid, ClipEvalType evaltype, string resource, SourceImageType target, Int32 left, Int32 top, Int32 width, Int32 height, Int32 priority, double require = REQUIRE_RATE)
        {
            reset();

            this.evaltype = evaltype;
            type = MatchType.Area;
            this.id = id;
            this.parentid = parentid;
            this.target = target;
            this.priority = priority;
            this.require = require;

            loadImage(resource);

            area.Left = left;
            area.Top = top;
            area.Width = width;
            area.Height = height;
        }

        /// <summary>
        /// Leaves image, mask, evaltype, type, require and name untouched, so it clears placement
        /// and results without unloading the template.
        /// </summary>
        public void reset()
        {
            id = 0; 
            parentid = 0;
            target = SourceImageType.Video;
            area = new Rect();
            matchRate = 0;
            matchX = 0;
            matchY = 0;
            priority = 0;
        }

        /// <summary>
        /// Releases only the Mats; the object's other fields stay readable.
        /// </summary>
        public void Dispose()
        {
            Misc.Dispose(image);
            Misc.Dispose(mask);
        }
    }

    /// <summary>
    /// The dictionaries own every MatchImage put into them: replacing an id disposes the old entry,
    /// and Dispose releases them all.
    /// </summary>
    public class MatchManager<_T> : IDisposable
    {
        // resource の画像を読み込むときの接頭字
        public string RCPREFIX = "";

        // ここからID で MatchImage を引く
        public Dictionary<Int32, MatchImage> imageSet = null;

        // ここから文字列で MatchImage を引く R,G,B で ID を分類しているため　使用可能な ID は "99999_R" 等の形式
        public Dictionary<string, MatchImage> extraImageSet = null;

        /// <summary>
        /// Frame set from the last Match call; rating and GetMatchImageRate read frames from it, so
        /// they need Match to have run first.
        /// </summary>
        public ParseImageSet images = null; 
        /// <summary>
        /// Hits from the last Match, starting with the root's child; each call makes a new list.
        /// </summary>
        public List<MatchImage> matchResult = null;

        // resource がどのアセンブリで実行されているかを特定
        public Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

        public MatchManager()
        {
            imageSet = new Dictionary<int, MatchImage>();
            extraImageSet = new Dictionary<string, MatchImage>();
        }

        /// <summary>
        /// Sets both this manager's assembly and the static one MatchImage loads from, which every
        /// other manager shares.
        /// </summary>
        public void SetRecourceOwnerAssembly(Assembly asm)
        {
            assembly = asm;
            MatchImage.SetRecourceOwnerAssembly(assembly);
        }


        /// <summary>
        /// A ClipRLine node is rejected before it is made, so nothing is registered for it.
        /// </summary>
        public void AddImage(Int32 parentid, Int32 id, ClipEvalType evaltype, string resource, SourceImageType target, Int32 x, Int32 y, Int32 priority, double require)
        {
            if (evaltype == ClipEvalType.ClipRLine)
            {
                throw new System.ArgumentException("evaltype = " + evaltype.ToString(), "Denied ClipEvalType");
            }

            MatchImage image = new MatchImage(id, parentid, evaltype, resource, target, x, y, priority, require);
            string filename = System.IO.Path.GetFileNameWithoutExtension(resource);
            // The name is the text after the last '.' in the file name without its extension; for
            // example App.Images.button.png gives App.Images.button and then button. With no '.',
            // LastIndexOf returns -1 and the whole name is kept.
            image.name = filename.Substring(filename.LastIndexOf(".") + 1);

            // Re-adding the same id replaces the earlier entry and releases its images.
            Misc.Dispose(GetMatchImage(id));
            imageSet[id] = image;

            // Colour nodes also need their three channel templates, which go into extraImageSet
            // under the same id.
            if(evaltype == ClipEvalType.ClipColor)
            {
                AddExtraImage(id, resource, require);
            }
        }
        /// <summary>
        /// Unlike the other overload, this one accepts ClipRLine; a ClipImage node made here has
        /// MatchType.Area, which rating rejects with an exception.
        /// </summary>
        public void AddImage(Int32 parentid, Int32 id, ClipEvalType evaltype, string resource, SourceImageType target, System.Drawing.Rectangle area, Int32 priority, double require)
        {
            MatchImage image = new MatchImage(id, parentid, evaltype, resource, target, area.Left, area.Top, area.Width, area.Height, priority, require);
            string filename = System.IO.Path.GetFileNameWithoutExtension(resource);
            image.name = filename.Substring(filename.LastIndexOf(".") + 1);

            // Same replace rule as the other overload: the old node under this id is disposed.
            Misc.Dispose(GetMatchImage(id));
            imageSet[id] = image;

            if (evaltype == ClipEvalType.ClipColor)
            {
                AddExtraImage(id, resource, require);
            }
        }

        // 辞書に { "[ID]_R", "[ID]_G", "[ID]_B" } を追加
        public void AddExtraImage(Int32 id, string resource, double require)
        {
            // Builds the channel file names by putting a suffix before the extension, so
            // dir/icon.png becomes dir/icon_R.png, dir/icon_G.png and dir/icon_B.png; each is
            // loaded as a Fixed ClipImage at (0, 0).
            MatchImage image;

            // ファイル名を R,G,B ごとに分離
            string directry = System.IO.Path.GetDirectoryName(resource);
            string name = System.IO.Path.GetFileNameWithoutExtension(resource);
            string ext = System.IO.Path.GetExtension(resource);
            string rc;
            string imageid;

            // R
            rc = System.IO.Path.Combine(directry, name + "_R" + ext);
            // Parent -1 and priority 9999 keep these out of pickup, which only takes priorities
            // below 10, so they are scored only through the ClipColor branch of rating.
            image = new MatchImage(id, -1, ClipEvalType.ClipImage, rc, SourceImageType.ExtraVideoR, 0, 0, 9999, require);
            imageid = string.Format("{0}_R", id);
            // Any earlier channel template for this id is disposed before it is overwritten.
            Misc.Dispose(GetExtraMatchImage(id, SourceImageType.ExtraVideoR));
            extraImageSet[imageid] = image;

            // G
            rc = System.IO.Path.Combine(directry, name + "_G" + ext);
            image = new MatchImage(id, -1, ClipEvalType.ClipImage, rc, SourceImageType.ExtraVideoG, 0, 0, 9999, require);
            imageid = string.Format("{0}_G", id);
            Misc.Dispose(GetExtraMatchImage(id, SourceImageType.ExtraVideoG));
            extraImageSet[imageid] = image;

            // B
            rc = System.IO.Path.Combine(directry, name + "_B" + ext);
            image = new MatchImage(id, -1, ClipEvalType.ClipImage, rc, SourceImageType.ExtraVideoB, 0, 0, 9999, require);
            imageid = string.Format("{0}_B", id);
            Misc.Dispose(GetExtraMatchImage(id, SourceImageType.ExtraVideoB));
            extraImageSet[imageid] = image;
        }

        public MatchImage GetMatchImage(int id)
        {
			if(imageSet.ContainsKey(id))
			{           
				return imageSet[id];
			}

			return null;
        }

        public MatchImage GetExtraMatchImage(int id, SourceImageType target)
        {
            string imageid = "";
            // The Video and ExtraVideo channel types map to the same key, so lookups still work
            // after rating retargets an extra image from ExtraVideoR to VideoR; any other target
            // leaves the key empty and the method returns null.
            switch (target)
            {
                case SourceImageType.VideoR: imageid = string.Format("{0}_R", id); break;
                case SourceImageType.VideoG: imageid = string.Format("{0}_G", id); break;
                case SourceImageType.VideoB: imageid = string.Format("{0}_B", id); break;
                case SourceImageType.ExtraVideoR: imageid = string.Format("{0}_R", id);  break;
                case SourceImageType.ExtraVideoG: imageid = string.Format("{0}_G", id);  break;
                case SourceImageType.ExtraVideoB: imageid = string.Format("{0}_B", id);  break;
            }

			if(extraImageSet.ContainsKey(imageid))
			{           
            	return extraImageSet[imageid];
			}

			return null;
        }

        public MatchImage GetMatchImage(object obj)
        {
            // Unboxing cast: obj must hold an Int32, otherwise the cast throws.
            Int32 id = (Int32)obj;

			if(imageSet.ContainsKey(id))
			{           
            	return imageSet[id];
			}

			return null;
        }

        /// <summary>
        /// Only nodes in imageSet are cleared; the channel templates in extraImageSet keep their
        /// rates.
        /// </summary>
        public void clearImageRate()
        {
            foreach (Int32 key in imageSet.Keys)
            {
                MatchImage match = imageSet[key];
                match.matchRate = 0;
            }
        }

        public int Match(ParseImageSet images)
        {
            this.images = images; // マッチング用の画面イメージ
            // rootId is 0 unless SetRootId changed it, so by default the first candidates are the
            // nodes whose parentid is 0.
            List<MatchImage> tree = pickup(rootId); // 基点を指定し、MatchImageの適用範囲から１つを選択

            matchResult = new List<MatchImage>(); // 経由路のリスト
            MatchImage current = rating(tree); // 適用範囲から選択された候補から一つ該当するものを抽出

            // The walk ends when rating finds no hit among the candidates, or when the latest hit
            // has no eligible children. Example: root 0 with child 5 hit, then 5's child 8 hit,
            // and 8 with no children, gives matchResult [5, 8] and returns 2.
            while (current != null) // 該当があれば抽出してループ終了
            {
                matchResult.Add(current); // 該当物をリストに入れる
                tree = pickup(current.id); // 親子関係を使い適用範囲を絞る
                if (tree.Count() == 0) // 絞れるところ終了
                {
                    break;
                }
                current = rating(tree); // 再度マッチング
            }

            // The count is the depth reached; 0 means nothing under the root matched.
            return matchResult.Count();
        }

        public void ClearResult()
        {
            // matchResult is null until Match has run, so this must follow Match.
            matchResult.Clear();
        }

        /// <summary>
        /// Zeroes the positions and rates of the nodes in imageSet only.
        /// </summary>
        private void reset()
        {
            foreach (Int32 key in imageSet.Keys)
            {
                MatchImage match = imageSet[key];
                match.matchX = 0;
                match.matchY = 0;
                match.matchRate = 0;
            }
        }

        private Int32 rootId = 0;
        public void SetRootId(Int32 rootid)
        {
            rootId = rootid;
        }

        public void SetRootId(object rootid)
        {
            // Unboxing cast, so an object holding anything other than an Int32 throws.
            rootId = (Int32)rootid;
        }

        public Int32 GetRootId()
        {
            return rootId;
        }

        /// <summary>
        /// Collects the direct children of parentid whose priority is below 10, sorted by ascending
        /// priority; rating relies on this order to stop after the first priority group that
        /// produced a hit.
        /// </summary>
        private List<MatchImage> pickup(Int32 parentid = 0)
        {
            // 基天 MatchImageを親にもつMatchImageのリストを作成
            List<MatchImage> images = new List<MatchImage>();
            foreach (Int32 key in imageSet.Keys)
            {
                var match = imageSet[key];
                if (match.parentid == parentid)
                {
                    // 優先度が10以上の候補は除外する
                    if (match.priority < 10)
                    {
                        images.Add(match);
                    }
                }
            }

            // 優先度順『0=最優先』で並び替え 値が小さいと先に処理される
            images.Sort((x, y) => x.priority - y.priority);

            // List.Sort is not stable, so nodes with equal priority come in no guaranteed order;
            // rating still takes the highest rate among them, but an exact tie goes to whichever
            // comes first.
            return images;
        }

        public int MatchImage2Range = 255;

        /// <summary>
        /// Reads from the ParseImageSet stored by Match.
        /// </summary>
        private Mat getTarget(SourceImageType target)
        {
            return images.getImage(target);
        }

        /// <summary>
        /// Maps each gauge type to a fill value (0 or 255) and a scan step: hAdd 1 scans left to
        /// right, -1 right to left, vAdd 1 top to bottom, and -1 bottom to top. Types not listed
        /// leave the rate at 0, and any exception is logged and also gives 0.
        /// </summary>
        private double ratingImage(Mat target, MatchImage match, ClipEvalType type)
        {
            double rate = 0;

            try
            {
                switch (type)
                {
                    case ClipEvalType.ClipXLeft:
                        rate = ratingGauge(target, match, new Scalar(0), 1, 0);
                        break;

                    case ClipEvalType.ClipYBottom:
                        rate = ratingGauge(target, match, new Scalar(0), -1, 0);
                        break;

                    case ClipEvalType.ClipXRight:
                        rate = ratingGauge(target, match, new Scalar(255), 1, 0);
                        break;
                    case ClipEvalType.ClipYTop:
                        rate = ratingGauge(target, match, new Scalar(255), -1, 0);
                        break;

                    case ClipEvalType.ClipYRight:
                        rate = ratingGauge(target, match, new Scalar(0), 0, 1);
                        break;

                    case ClipEvalType.ClipYLeft:
                        rate = ratingGauge(target, match, new Scalar(255), 0, 1);
                        break;

                    case ClipEvalType.ClipXBottom:
                        rate = ratingGauge(target, match, new Scalar(0), 0, -1);
                        break;

                    case ClipEvalType.ClipXTop:
                        rate = ratingGauge(target, match, new Scalar(255), 0, -1);
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Exception = {e.Message}\r\n{e.StackTrace}");
            }

            return rate;
        }
        /// <summary>
        /// Counts how many pixels in a row, from the start edge along the step direction, equal the
        /// fill value; that run divided by length is the fill ratio. The result is binary:
        /// matchRate becomes 1 when the ratio reaches require, otherwise 0. Example: area 200 wide
        /// and 10 high, hAdd 1, first mismatch at x = 50 gives count 50, rate 0.25, matchX 25
        /// (percent) and matchY 50 (pixels), and with require 0.97 the node scores 0.
        /// </summary>
        private double ratingGauge(Mat _target, MatchImage match, Scalar cntColor, int hAdd, int vAdd)
        {
            Mat target = _target[match.area];

            int length = Math.Max(target.Width, target.Height);
            int count = length;

            // An empty crop would make the ratio 0/0, so it scores 0 early.
            if (length == 0)
            {
                target.Dispose();
                return 0;
            }

            // 値は読み取るだけなので、変更不可
            Mat<byte> rtbw = new Mat<byte>(target);
            var index = rtbw.GetIndexer();

            // 行毎に捜査するわけではないので
            int x = (hAdd < 0) ? (target.Width - 1) : 0;  // 逆順か正順かで開始位置が違う
            int y = (vAdd < 0) ? (target.Height - 1) : 0;

            // If every pixel on the path matches, count keeps its starting value length and the
            // ratio is 1.
            for (int i = 0; i < length; i++)
            {
                Scalar pixel = (Scalar)index[y, x];// ゲージ部分の色と一致しない箇所
                // The comparison is exact, so any value other than the fill value, however close,
                // ends the run.
                if (pixel != cntColor)
                {
                    count = i;
                    break;
                }

                x += hAdd;
                y += vAdd;
            }
            rtbw.Dispose();
            target.Dispose();
            double rate = (double)count / (double)length;

            // The scanned axis gets the percentage and the other axis gets the raw pixel count.
            match.matchX = (hAdd != 0) ? (int)(rate * 100) : count;
            match.matchY = (vAdd != 0) ? (int)(rate * 100) : count;

            if (rate >= match.require)
            {
                match.matchRate = 1;
                return 1;
            }

            match.matchRate = 0;
            return 0;
        }

        private double matchImage(Mat _target, MatchImage match)
        {
            // An area that is not fully inside the frame scores 0 without touching matchRate, so
            // the node keeps its previous rate.
            Rect bounds = new Rect(0, 0, _target.Width, _target.Height );

            if (!bounds.Contains(match.area))
            {
                return 0;
            }

            Mat target = _target[match.area];

            double rate = MiscCv.MatchImage(target, match.image);
            match.matchRate = rate;
            target.Dispose();
            return rate;
        }

        // 範囲に大きさがあれば範囲内だけを、無ければフレーム全体を探索する
        double matchImageInArea(Mat target, MatchImage match)
        {
            if (match.area.Width == 0 || match.area.Height == 0)
            {
                return matchImageArea(target, match);
            }
            using (Mat rtarget = target[match.area])
            {
                return matchImageArea(rtarget, match);
            }
        }

        /// <summary>
        /// Searches the whole of _target for the template and converts the found position to frame
        /// coordinates. Example: area at (100, 50) and the template found at (7, 3) inside the crop
        /// give matchX 107 and matchY 53.
        /// </summary>
        double matchImageArea(Mat _target, MatchImage match)
        {
            Rect bounds = new Rect(0, 0, match.image.Width, match.image.Height);

            // The template must fit inside the searched image; otherwise 0 is returned, and
            // matchRate and the position are left unchanged.
            if (!new Rect(0, 0, _target.Width, _target.Height).Contains(bounds)) // テンプレートの指定した位置が　取り込んだ画像範囲内か
            {
                return 0;
            }

            double rate = MiscCv.MatchImageArea(_target, match.image, ref match.matchX, ref match.matchY);

            match.matchRate = rate;
            match.matchX += match.area.Left;
            match.matchY += match.area.Top;

            return rate;
        }

        // MatchImage.target で指定したフレーム画像に　MatchImage.image で指定した画像をマッチングさせる
        public List<OpenCvSharp.Point> GetMatchImageRate(MatchImage match)
        {
            Mat target = getTarget(match.target);

            Rect bounds = new Rect(0, 0, match.image.Width, match.image.Height);

            if (!new Rect(0, 0, target.Width, target.Height).Contains(bounds)) // テンプレートの指定した位置が　取り込んだ画像範囲内か
            {
                return null;
            }

            Mat area = target[match.area];
            // Points come back relative to the crop and are shifted below into frame coordinates.
            List<OpenCvSharp.Point> points = MiscCv.GetMatchImageRate(area, match.image, match.require);
            area.Dispose();

            // Copying to an array lets each Point, a struct, be changed in place; through a List
            // indexer the change would apply only to a copy.
            var pitems = points.ToArray();
            for (int i = 0; i < pitems.Count(); i++)
            {
                pitems[i].X += match.area.Left;
                pitems[i].Y += match.area.Top;
            }

            return pitems.ToList();
        }

        /// <summary>
        /// Scores a single node on its own; the colour branch uses this for the channel templates.
        /// </summary>
        public MatchImage rating(MatchImage match)
        {
            return rating(new List<MatchImage>() { match });
        }

        // 引数の候補から、一つを採用する
        public MatchImage rating(List<MatchImage> list)
        {
            // Assumes the list is sorted by ascending priority, as pickup returns it. Each node is
            // scored and its match fields updated; the best rate above the threshold within a
            // priority group wins, and lower groups are tried only if no higher group produced a
            // hit.
            double hitrate = 0;
            MatchImage hitmatch = null;
            Int32 priority = -1;

            for (int i = 0; i < list.Count(); i++)
            {
                double rate = 0;
                MatchImage match = list[i];

                // Example: with priorities [1, 1, 2], if either priority-1 node passes, the
                // priority-2 node is never scored.
                if (match.priority != priority) // 同優先度の中で一つでも判定が確定したら以後の処理は行わない
                {
                    if (hitrate != 0)
                    {
                        break;
                    }
                    priority = match.priority;
                }

                Mat target = getTarget(match.target);

                // Nodes with target None are skipped and score 0, though getTarget has already
                // been called for them.
                if(match.target == SourceImageType.None)
                {

                }
                else
                {
                    switch (match.evaltype)
                    {
                        case ClipEvalType.ClipImage:
                            // Area nodes of this type are refused; the exception is not caught
                            // here, so it propagates out of Match.
                            if (match.type == MatchType.Area)
                            {
                                throw new InvalidOperationException("MatchType.Areaはもう使わない！");
                            }

                            if (match.target != SourceImageType.ExtraVideoR &&
                                match.target != SourceImageType.ExtraVideoG &&
                                match.target != SYREVIK.SourceImageType.ExtraVideoB)
                            {
                                rate = matchImage(target, match);
                            }
                            else
                            {
                                rate = matchImage(target, match);
                            }
                            break;

                        case ClipEvalType.ClipEvalSimple:
                            rate = ratingImage(target, match, ClipEvalType.ClipXRight);
                            break;

                        case ClipEvalType.ClipXLeft:
                        case ClipEvalType.ClipXRight:
                        case ClipEvalType.ClipYBottom:
                        case ClipEvalType.ClipYTop:
                        case ClipEvalType.ClipYLeft:
                        case ClipEvalType.ClipYRight:
                        case ClipEvalType.ClipXBottom:
                        case ClipEvalType.ClipXTop:
                            rate = ratingImage(target, match, match.evaltype);
                            break;

                        case ClipEvalType.ClipRLine:
                            rate = matchImageInArea(target, match);
                            break;

                        // カラーを３要素の構成により比較
                        case ClipEvalType.ClipColor:

                            rate = matchImageInArea(target, match);

                            // Provisional rate, replaced below once the channel scores are known.
                            match.matchRate = rate / 4.0;

                            try
                            {
                                MatchImage mionr = GetExtraMatchImage(match.id, SourceImageType.VideoR);
                                // Each channel template is moved to the gray hit position, which
                                // matchImageArea left in frame coordinates, and retargeted to its
                                // colour frame, then scored as a Fixed ClipImage through rating.
                                mionr.target = SourceImageType.VideoR; mionr.area.Left = match.matchX; mionr.area.Top = match.matchY; rating(new List<MatchImage>() { mionr });
                                MatchImage miong = GetExtraMatchImage(match.id, SourceImageType.VideoG);
                                miong.target = SourceImageType.VideoG; miong.area.Left = match.matchX; miong.area.Top = match.matchY; rating(new List<MatchImage>() { miong });
                                MatchImage mionb = GetExtraMatchImage(match.id, SourceImageType.VideoB);
                                mionb.target = SourceImageType.VideoB; mionb.area.Left = match.matchX; mionb.area.Top = match.matchY; rating(new List<MatchImage>() { mionb });

                                // All three channels must reach require; the result is then the
                                // mean of the four rates. Example with require 0.97: gray 0.99, R
                                // 0.98, G 0.97 and B 0.99 give 0.9825, while G at 0.96 gives 0.
                                if ((mionr.matchRate < match.require || miong.matchRate < match.require) || mionb.matchRate < match.require)
                                {
                                    rate = 0;
                                }
                                else
                                {
                                    rate = (rate + mionr.matchRate + miong.matchRate + mionb.matchRate) / 4.0;
                                }
                                match.matchRate = rate;
                            }
                            catch (Exception)
                            {
                                // A missing channel template makes GetExtraMatchImage return null,
                                // and the exception that follows lands here, scoring the node 0.
                                rate = 0;
                            }
                            break;
                    }

                    // Priority-0 nodes are scored but never selected, and because they leave
                    // hitrate at 0 they never stop the next group.
                    if (match.priority != 0)
                    {
                        // A require of 0 falls back to REQUIRE_RATE, and the rate must be strictly
                        // greater; gauge types score 1 or 0, so they pass whenever the threshold
                        // is below 1.
                        double rq = (match.require == 0) ? MatchImage.REQUIRE_RATE : match.require;
                        if (rate > rq)
                        {
                            // Within a group only a strictly higher rate replaces the current hit,
                            // so on a tie the earlier node stays.
                            if (rate > hitrate)
                            {
                                hitrate = rate;
                                hitmatch = match;
                            }
                        }
                    }
                }
            }

            return hitmatch;
        }

        /// <summary>
        /// Releases every template in both dictionaries and empties them; matchResult and images
        /// are left as they are.
        /// </summary>
        public void Dispose()
        {
            foreach (Int32 key in imageSet.Keys)
            {
                MatchImage match = imageSet[key];
                match.Dispose();
            }
            imageSet.Clear();

            foreach (string key in extraImageSet.Keys)
            {
                MatchImage match = extraImageSet[key];
                match.Dispose();
            }
            extraImageSet.Clear();
        }
    }

    /// <summary>
    /// Gives each template name a sequential number and turns a list of hits back into a dotted
    /// path of names.
    /// </summary>
    public class MatchPathMap
    {
        // MatchPath での name -> 数値表記　マッピングテーブル
        public Dictionary<string, Int32> IdMap = new Dictionary<string, Int32>();
        // MatchPath での数値表記 -> name　マッピングテーブル
        public Dictionary<Int32, string> IdNameMap = new Dictionary<Int32, string>();

        public MatchPathMap()
        {

        }

        //． 以降の数値表記に変換する
        private string parseID(string orgId)
        {
            // Returns the text after the last '.', or null when there is none; for example
            // Scene.Title.Menu gives Menu.
            int pos = orgId.LastIndexOf('.');
            if (pos == -1) return null;

            string id = orgId.Substring(pos + 1);

            return id;
        }

        /// <summary>
        /// Numbers names from 1 in order of first appearance, a parent before its child, so 0 is
        /// never assigned. Entries with a blank parentid get no number unless they appear as
        /// another entry's parent. Example: entries (A.b, parent A) then (A.c, parent A) give A =
        /// 1, A.b = 2 and A.c = 3.
        /// </summary>
        public void BuildId(TemplateXml template)
        {
            IdMap.Clear();
            IdNameMap.Clear();

            int index = 1;
            for (int c = 0; c < template.list.Count(); c++)
            {
                ClipSource source = template.list[c];
                if (!String.IsNullOrWhiteSpace(source.parentid))
                {
                    // parent 分のID振り
                    if (!IdMap.ContainsKey(source.parentid))
                    {
                        IdMap[source.parentid] = index;
                        IdNameMap[index] = source.parentid;
                        index++;
                    }

                    // 自ID分のID振り
                    if (!IdMap.ContainsKey(source.id))
                    {
                        IdMap[source.id] = index;
                        IdNameMap[index] = source.id;
                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Starts with the last segment of the root's name and adds one segment per hit; an id
        /// missing from IdNameMap throws KeyNotFoundException. Example: root Scene.Title with hits
        /// Scene.Title.Menu and Scene.Title.Menu.Start gives Title.Menu.Start. A name with no '.'
        /// gives null from parseID, which concatenation treats as empty.
        /// </summary>
        public string GetMatchPath(List<MatchImage> matchResult, Int32 rootid)
        {
            string path = "";
            // Nothing matched, so there is no path, not even the root.
            if (matchResult.Count() <= 0) return "";

            // 起点のノード名
            string id = IdNameMap[rootid];

            path = parseID(id);

            // サフィックス
            for (int i = 0; i < matchResult.Count(); i++)
            {
                id = IdNameMap[matchResult[i].id];
                path += ((i == 0) ? "." : ".") + parseID(id);
            }

            return path;
        }

        /// <summary>
        /// Enum.Parse throws for a name that is not a member, and T must be an enum type.
        /// </summary>
        public static T ToEnum<T>(string val)
        {
            // 文字列をEnum型に変換する
            T ret = (T)Enum.Parse(typeof(T), val);
            return ret;
        }

        /// <summary>
        /// Converts each hit id to T through its TypeConverter, starting from the decimal string,
        /// and prints the result, so for an enum T a value that has a member prints as the member
        /// name. The root is printed with its own ToString once, before the first segment.
        /// </summary>
        public static string GetMatchPath<T>(List<MatchImage> matchResult, object rootid)
        {
            string path = "";
            if (matchResult.Count() <= 0) return "";

            string id;

            System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));

            // サフィックス
            for (int i = 0; i < matchResult.Count(); i++)
            {
                id = ((T)converter.ConvertFromString(matchResult[i].id.ToString())).ToString();
                path += ((i == 0) ? rootid.ToString()+"." : ".") + id;
            }

            return path;
        }
    }
}
