/*
 * Scores how well an image matches a template with OpenCV, and reads digit strings from an image
 * by comparing each digit cell against a vertical strip of ten digit templates. The equal-size
 * matchers (MatchImage, MatchImageGF, MatchImage2) produce one score each, after grey-only
 * filtering, a mask or a neighbour-sign test. MatchImageArea and GetMatchImageRate slide a smaller
 * template over a larger image and return the best position or every position above a threshold,
 * and PtGroupUp thins that list. ScanNumeric and ScanNumericGF call a matcher once per digit and
 * candidate, and ParseNum turns their string into an integer. The matchers catch exceptions from
 * their OpenCV calls, print them and return -1 or null, while the equal-size ones throw
 * ArgumentException on a size mismatch before matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using utils;

namespace SYREVIK
{
    public class MiscCv
    {
        /// <summary>
        /// Returns the CCoeffNormed score of two images of equal size, a value in [-1, 1]. A
        /// failure inside OpenCV is logged and gives -1, which stays below the 0.8 floor that
        /// ScanNumeric uses.
        /// </summary>
        public static double MatchImage(Mat srcImage, Mat tmpImage)
        {
            // A 1x1 float result is what MatchTemplate produces for equal sizes: (W - W + 1) by (H
            // - H + 1).
            Mat result = new Mat(
                    new OpenCvSharp.Size(1, 1),
                    MatType.CV_32FC1);
            if (srcImage.Width != tmpImage.Width)
            {
                throw new ArgumentException("srcImage.Width != tmpImage.Width", "MatchImage");
            }
            if (srcImage.Height != tmpImage.Height)
            {
                throw new ArgumentException("srcImage.Height != tmpImage.Height", "MatchImage");
            }
            double maxval = 0;
            double minval = 0;
            try
            {
                Cv2.MatchTemplate(srcImage, tmpImage, result, TemplateMatchModes.CCoeffNormed);
                OpenCvSharp.Point minloc, maxloc;
                // With a single cell, minval and maxval are the same value; only maxval is
                // returned.
                Cv2.MinMaxLoc(result, out minval, out maxval, out minloc, out maxloc);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception = {0}\r\n{1}", ex.Message, ex.StackTrace);
                return -1;
            }
            finally
            {
                // Released in finally so the native buffer is freed on both the success path and
                // the -1 path.
                result.Dispose();
            }
            return maxval;
        }

        /// <summary>
        /// Same as MatchImage, except that every pixel of srcImage whose three channels are not all
        /// equal is set to black first, so only grey pixels take part. srcImage is read as
        /// 3-channel bytes. Example: (120,120,120) is kept, while (120,121,120) becomes (0,0,0).
        /// </summary>
        public static double MatchImageGF(Mat srcImage, Mat tmpImage, Mat rgbImage)
        {
            Mat result = new Mat(
                    new OpenCvSharp.Size(1, 1),
                    MatType.CV_32FC1);
            if (srcImage.Width != tmpImage.Width)
            {
                throw new ArgumentException("srcImage.Width != tmpImage.Width", "MatchImageGF");
            }
            if (srcImage.Height != tmpImage.Height)
            {
                throw new ArgumentException("srcImage.Height != tmpImage.Height", "MatchImageGF");
            }

            // Works on a clone so the caller's image is left unchanged; the clone is disposed in
            // finally.
            Mat matchImage = srcImage.Clone();
            // Flat pixel index: row = i / Width, column = i % Width. For width 10, i = 23 is row
            // 2, column 3.
            for (int i = 0; i < srcImage.Width * srcImage.Height; ++i)
            {
                Vec3b pt = srcImage.Get<Vec3b>(i / srcImage.Width, i % srcImage.Width);
                if (pt.Item0 != pt.Item1 || pt.Item1 != pt.Item2 || pt.Item2 != pt.Item0)
                {
                    matchImage.Set<Vec3b>(i / srcImage.Width, i % srcImage.Width, new Vec3b(0, 0, 0));
                }
            }


            double maxval = 0;
            double minval = 0;
            try
            {
                Cv2.MatchTemplate(matchImage, tmpImage, result, TemplateMatchModes.CCoeffNormed);
                OpenCvSharp.Point minloc, maxloc;
                Cv2.MinMaxLoc(result, out minval, out maxval, out minloc, out maxloc);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception = {0}\r\n{1}", ex.Message, ex.StackTrace);
                return -1;
            }
            finally
            {
                matchImage.Dispose();
                result.Dispose();
            }
            return maxval;
        }

        /// <summary>
        /// Matches only the pixels selected by mask. A black copy is made, and srcImage is copied
        /// onto it where mask is non-zero. Unmasked pixels therefore compare as black against the
        /// template, which is used in full.
        /// </summary>
        public static double MatchImage(Mat srcImage, Mat tmpImage, Mat mask)
        {
            Mat result = new Mat(
                    new OpenCvSharp.Size(1, 1),
                    MatType.CV_32FC1);
            if (srcImage.Width != tmpImage.Width)
            {
                throw new ArgumentException("srcImage.Width != tmpImage.Width", "MatchImage mask");
            }
            if (srcImage.Height != tmpImage.Height)
            {
                throw new ArgumentException("srcImage.Height != tmpImage.Height", "MatchImage mask");
            }


            Mat matchImage = srcImage.Clone();
            // SetIdentity with black writes zero on the diagonal and zero elsewhere, so the whole
            // canvas is black.
            matchImage.SetIdentity(Scalar.Black);
            srcImage.CopyTo(matchImage, mask);

            double maxval = 0;
            double minval = 0;
            try
            {
                Cv2.MatchTemplate(matchImage, tmpImage, result, TemplateMatchModes.CCoeffNormed);
                OpenCvSharp.Point minloc, maxloc;
                Cv2.MinMaxLoc(result, out minval, out maxval, out minloc, out maxloc);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception = {0}\r\n{1}", ex.Message, ex.StackTrace);
                return -1;
            }
            finally
            {
                result.Dispose();
                matchImage.Dispose();
            }
            return maxval;
        }

        //重新编写的，Left<=x<right,top<=y<bottom
        public static bool PtInRect(Rect rect, int x, int y)
        {
            if ((x < rect.Left) || (x >= rect.Right) || (y < rect.Top) || (y >= rect.Bottom))
                return false;
            return true;
        }

        #region custom matchTemplate search

        //搜索标准：相对差值，计算与周围8点的比例是否相同，以及大于某差值的象素点占比。

        /// <summary>
        /// 参考八领域算法，全搜索匹配精度和速度比较差
        /// </summary>
        /// <param name="image"></param>
        /// <param name="templ"></param>
        /// <param name="result"></param>
        public static void MatchTemplateVector(Mat image, Mat templ, Mat result,int range= 255)
        {
            OpenCvSharp.Size sizeI = image.Size();//原始图像大小
            double dif = 0;
            Rect roi = new Rect(0, 0, sizeI.Width, sizeI.Height);

            // Only these four neighbour offsets, as (dx, dy), are compared with each pixel.
            OpenCvSharp.Point[] array = new OpenCvSharp.Point[] {
                new OpenCvSharp.Point(0, -1),//up
                new OpenCvSharp.Point(1, 0),//right
                new OpenCvSharp.Point(0, 1),//down
                new OpenCvSharp.Point(-1, 0), //left
            };

            dif = 0;
            // nod counts the pixels whose template neighbourhood has enough contrast (sumTemp2 >=
            // range). It becomes the denominator of the final score.
            int nod = 0;

            // The pixels are read as doubles, so both images are converted once rather than wrapped.
            Mat<double> m1 = new Mat<double>();
            // Conversion to CV_64FC1 expects single-channel input. The template is indexed at the
            // image's coordinates, so both must be the same size, as MatchImage2 checks.
            image.ConvertTo(m1, MatType.CV_64FC1);
            MatIndexer<double> idx1 = m1.GetIndexer();
            Mat<double> m2 = new Mat<double>();
            templ.ConvertTo(m2, MatType.CV_64FC1);
            MatIndexer<double> idx2 = m2.GetIndexer();

            for (int j = 0; j < sizeI.Height; j++)
            {
                for (int i = 0; i < sizeI.Width; i++)
                {
                    double[] refarray = new double[array.Length];
                    double[] array2 = new double[array.Length];
                    
                    double sumTemp2 = 0;
                    double sumvec = 0;
      
                    for (int v = 0; v < array.Length; v++)
                    {
                        int ix = array[v].X;
                        int iy = array[v].Y;
                        // Neighbours outside the image are skipped and leave 0 in both arrays, and
                        // 0 counts as non-negative in the sign test below.
                        if (PtInRect(roi, i + ix, j + iy) == true)
                        {

                            // Signed difference, neighbour minus centre, in the image; the
                            // template's matching difference follows.
                            double k = idx1[j + iy, i + ix] - idx1[j, i];
                            array2[v] = k;
                            sumvec += Math.Abs(k);

                            
                            //无操作相同的差值才是有意义的
                            k = idx2[j + iy, i + ix] - idx2[j, i];
                            refarray[v] = k;
                            sumTemp2 += Math.Abs(k);
                        }
                    }

                    double rate = 0;
                    //数值间有一定的差异，比如tmp内容存在于srcimage中。 则相差值不会小于255
                    if (sumTemp2 >= range)
                    {
                        // Example with range 255: a template centre of 10 with neighbours 100,
                        // 100, 10, 10 sums to 180 and is ignored. Neighbours 200, 200, 10, 10 sum
                        // to 380, so the pixel counts.
                        nod++;
                        bool compare = true;
                        // The pixel scores 1 only when each neighbour difference has the same sign
                        // in image and template, with zero grouped with positive. A single
                        // mismatch leaves rate at 0.
                        for (int v=0;v< array.Length; ++v)
                        {
                            //先判断等于0的情况，比如噪音点，为了区分
                            if((refarray[v]>=0) != (array2[v]>=0))
                            {
                                compare = false;
                                break;
                            }
                        }
                        if (compare == true)
                        {
                            rate = 1;
                        }
                    }
                    // rate is 1 only when nod was just incremented, so this adds this pixel's 0 or
                    // 1 to dif.
                    if (nod > 0)
                    {
                        dif += rate;
                    }
                }
            }
            m1.Dispose();
            m2.Dispose();
            // The score is the fraction of contrasting pixels whose sign pattern agrees, in [0,
            // 1]. With none, an integer 0 is written, which has the same bits as float 0.
            if (nod > 0)
            {
                double rate = dif / nod;
                result.Set<float>(0, 0, (float)rate);
            }
            else
            {
                result.Set<int>(0, 0, 0);
            }
        }


        /// <summary>
        /// Equal-size wrapper over MatchTemplateVector. The 1x1 result receives its single score
        /// and MinMaxLoc reads it back, so the return is in [0, 1], or -1 after a caught exception.
        /// range is passed through as the contrast threshold.
        /// </summary>
        public static double MatchImage2(Mat srcImage, Mat tmpImage,int range)
        {
            Mat result = new Mat(
                    1, 1,
                    MatType.CV_32FC1);
            if (srcImage.Width != tmpImage.Width)
            {
                throw new ArgumentException("srcImage.Width != tmpImage.Width", "MatchImage2");
            }
            if (srcImage.Height != tmpImage.Height)
            {
                throw new ArgumentException("srcImage.Height != tmpImage.Height", "MatchImage2");
            }
            double maxval = 0;
            double minval = 0;
            try
            {
                MatchTemplateVector(srcImage, tmpImage, result,range);
                OpenCvSharp.Point minloc, maxloc;
                Cv2.MinMaxLoc(result, out minval, out maxval, out minloc, out maxloc);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception = {0}\r\n{1}", ex.Message, ex.StackTrace);
                return -1;
            }
            finally
            {
                result.Dispose();
            }
            return maxval;
        }


        //掩码下的异或对比
        public static void AreaMatchTemplate(Mat image, Mat templ, Mat result, Mat mask)
        {
            // Holds the masked XOR of the current window against the template.
            Mat temp = new Mat(new OpenCvSharp.Size(templ.Width, templ.Height), MatType.CV_8U);
            // The number of mask pixels is the denominator, so the score is the share of masked
            // pixels where window and template are equal.
            double maskcount = mask.CountNonZero();
            double dif = 0;

            // Visits every top-left position where the template fits, the last one included. For a
            // 10-wide image and a 4-wide template, i runs 0..6.
            for (int j = 0; j <= (image.Height - templ.Height); j++)
            {
                for (int i = 0; i <= (image.Width - templ.Width); i++)
                {
                    // Cleared for each window so that pixels outside the mask, which the masked
                    // XOR leaves unwritten, stay zero and are not counted.
                    temp.SetIdentity(Scalar.Black);
                    Mat tmp = image[new Rect(i, j, templ.Width, templ.Height)]; 
                    Cv2.BitwiseXor(tmp, templ, temp, mask);
                    tmp.Dispose();

                    double diftemp = temp.CountNonZero();
                    // Example: 50 mask pixels with 5 differing give 1 - 5/50 = 0.9. Set<double>
                    // needs result to be a 64-bit float Mat.
                    dif = 1 - diftemp / maskcount;

                    result.Set<double>(j, i, dif);

                    // A perfect score ends the current row early, so the rest of that row in
                    // result keeps its earlier values.
                    if (dif == 1)
                        break;//跳出内循环                                    
                }

            }
            temp.Dispose();
        }

        #endregion

        /// <summary>
        /// Slides tmpImage across a larger srcImage and returns the best CCoeffNormed score. matchx
        /// and matchy receive the top-left corner of the best window, and they are left unchanged
        /// when -1 is returned.
        /// </summary>
        public static double MatchImageArea(Mat srcImage, Mat tmpImage,ref int matchx, ref int matchy)
        {
            // One cell per candidate position: a 100x50 image and a 20x10 template give 81x41.
            Mat result = new Mat(
                    new OpenCvSharp.Size(
                        srcImage.Width - tmpImage.Width + 1,
                        srcImage.Height - tmpImage.Height + 1),
                    MatType.CV_32FC1);
            double maxval = 0;
            double minval = 0;
            try
            {
                Cv2.MatchTemplate(srcImage, tmpImage, result, TemplateMatchModes.CCoeffNormed);
                OpenCvSharp.Point minloc, maxloc;
                Cv2.MinMaxLoc(result, out minval, out maxval, out minloc, out maxloc);
                matchx = maxloc.X;
                matchy = maxloc.Y;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception = {0}\r\n{1}", ex.Message, ex.StackTrace);
                return -1;
            }
            finally
            {
                result.Dispose();
            }
            return maxval;
        }


        /// <summary>
        /// 获取所有不小于指定阈值的匹配数据
        /// opencv排列顺序比较奇异，之前计算错误了。
        /// 参照lua代码，才知道返回的是坐标是所给子图像的左上角点.
        /// </summary>
        /// <param name="srcImage"></param>
        /// <param name="tmpImage"></param>
        /// <param name="threshold"></param>
        /// <returns>点集合</returns>
        public static List<OpenCvSharp.Point> GetMatchImageRate(Mat srcImage, Mat tmpImage, double threshold)
        {
            List<OpenCvSharp.Point> ptList = new List<OpenCvSharp.Point>();
            Mat result = new Mat(
                    new OpenCvSharp.Size(
                        srcImage.Width - tmpImage.Width + 1,
                        srcImage.Height - tmpImage.Height + 1),
                    MatType.CV_32FC1);

            try
            {
                Cv2.MatchTemplate(srcImage, tmpImage, result, TemplateMatchModes.CCoeffNormed);
                Mat<float> m1 = new Mat<float>(result);
                MatIndexer<float> idx = m1.GetIndexer();

                for (int j = 0; j < result.Height; j++)
                {
                    for (int i = 0; i < result.Width; i++)
                    {
                        // Strictly greater, so a score exactly equal to threshold is left out.
                        if (idx[j, i] > threshold)
                        {
                            ptList.Add(new OpenCvSharp.Point(i, j));
                        }
                    }
                }

                // Sorts by score, highest first, reading from the result before it is disposed.
                // Equal scores compare as 0, and List.Sort is not stable, so their order is not
                // fixed.
                ptList.Sort((OpenCvSharp.Point pt1, OpenCvSharp.Point pt2) =>
                {
                    double delta = idx[pt2.Y, pt2.X] - idx[pt1.Y, pt1.X];
                    if (delta != 0)
                    {
                        if (delta > 0)
                            return 1;
                        return -1;
                    }
                    return 0;
                });
                m1.Dispose();

            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception = {0}\r\n{1}", ex.Message, ex.StackTrace);
                // Returns null on failure, while an empty list means no position passed the
                // threshold.
                return null;
            }
            finally
            {
                result.Dispose();
            }
            return ptList;
        }


        /// <summary>
        /// Greedy thinning: points are taken in list order, and each is kept only if no kept point
        /// lies closer than radius (Euclidean, strict). With a score-sorted list, each kept point
        /// is the best in its area. Example with radius 5: (0,0) is kept, (3,4) at distance exactly
        /// 5 is kept, and (1,1) is dropped.
        /// </summary>
        public static List<OpenCvSharp.Point> PtGroupUp(List<OpenCvSharp.Point> list, int radius)
        {
            List<OpenCvSharp.Point> result = new List<OpenCvSharp.Point>();
            try
            {
                // All is used as a loop. The outer lambda always returns true so every point is
                // visited, and the inner one returns false to stop at the first close point.
                list.All((OpenCvSharp.Point point) =>
                {
                    bool found = false;
                    result.All((OpenCvSharp.Point pt) =>
                    {
                        if (Math.Sqrt(Math.Pow(point.X - pt.X, 2) + Math.Pow(point.Y - pt.Y, 2)) < radius)
                        {
                            found = true;
                            return false;
                        }
                        return true;
                    });
                    if (!found)
                    {
                        result.Add(point);
                    }  
                    return true;
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception = {0}\r\n{1}", ex.Message, ex.StackTrace);
                return null;
            }
            return result;
        }


        /// <summary>
        /// Builds a single-channel mask that is white wherever image has a non-zero byte, grown by
        /// one pixel on each side, like a 3x3 dilation. image is read as 8-bit single-channel. An
        /// error part-way through is logged, and the partly drawn mask is still returned.
        /// </summary>
        public static Mat buildmask(Mat image)
        {
            Console.WriteLine(string.Format("image.Type:{0}", image.Type()));
            Mat mask = new Mat(
                    new OpenCvSharp.Size(image.Width, image.Height),
                    MatType.CV_8UC1);
            // SetIdentity with black clears every element to zero.
            mask.SetIdentity(Scalar.Black);


            Mat<byte> ystrideIdx = new Mat<byte>(image);
            MatIndexer<byte> idxY = ystrideIdx.GetIndexer();
            int n = 0;
            try
            {
                for (int j = 0; j < image.Height; j++)
                {
                    for (int i = 0; i < image.Width; i++)
                    {
                        if (idxY[j, i] != 0)
                        {
                            // Thickness -1 fills the rectangle, and OpenCV clips corners that fall
                            // outside the mask.
                            mask.Rectangle(new OpenCvSharp.Point(i - 1, j - 1), new OpenCvSharp.Point(i + 1, j + 1), Scalar.White, -1);//绘制了一个闭区间...所以具体外扩布局需要修正-(1-1) (1+1)
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception = {0}\r\n{1}", ex.Message, ex.StackTrace);
                Console.WriteLine(string.Format("n={0}",n));
            }
            ystrideIdx.Dispose();
            return mask;
        }


        /// <summary>
        /// img_tab_selected没有完全被遮住，只能以此对比检测
        /// </summary>
        /// <param name="image"></param>
        /// <param name="templ"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static string ScanNumeric(Mat image, Mat templ, int x, int y, int digits,bool beginlow)
        {
            // templ is a vertical strip of ten equal cells, with digit 0 at the top. For a 12x200
            // strip, each digit is 12x20, and digit j starts at row 20 * j.
            string result = "";
            int w = templ.Width;
            int h = templ.Height / 10;
            // r is the step between digit cells. With beginlow, the cells are read right to left
            // starting at x, and the string is reversed at the end. Example: x = 100, w = 12,
            // three digits read cells at 100, 88 and 76.
            int r = beginlow?-w:w;
            int sx = x;
            for (int i = 0; i < digits; ++i)
            {
                // The starting max of 0.8 is also the acceptance floor: a digit is chosen only if
                // its score is above 0.8, and the highest wins. On a tie the lower digit is kept,
                // because the test is strict.
                double max = 0.8;
                int checkval = -1;
                for (int j = 0; j < 10; ++j)
                {
                    Mat tmp1 = image[new Rect(sx + r * i, y, w, h)];
                    Mat tmp2 = templ[new Rect(0, h * j, w, h)];
                    double val = MatchImage(tmp1, tmp2);
                    tmp2.Dispose();
                    tmp1.Dispose();

                    if (val > max)
                    {
                        max = val;
                        checkval = j;
                    }
                }
                if (checkval != -1)
                {
                    result += checkval;
                }
                else
                {
                    // An unmatched cell gives '_', which ParseNum later drops.
                    result += "_";
                }
            }
            if (beginlow)//high character first
            {
                // Example: cells read right to left as 5, 2, 1 give "521", which is reversed to
                // "125".
                char[] array = result.ToCharArray();
                Array.Reverse(array);
                result = new string(array);
            }
            return result;
        }


        /// <summary>
        /// img_tab_selected没有完全被遮住，只能以此对比检测
        /// </summary>
        /// <param name="image"></param>
        /// <param name="templ"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static string ScanNumericGF(Mat rgb, Mat image, Mat templ, int x, int y, int digits, bool beginlow)
        {
            // Same digit reader as ScanNumeric, except that each cell is scored with MatchImageGF,
            // so non-grey pixels of the cell are blacked out before matching.
            string result = "";
            int w = templ.Width;
            int h = templ.Height / 10;
            int r = beginlow ? -w : w;
            int sx = x;
            for (int i = 0; i < digits; ++i)
            {
                double max = 0.8;
                int checkval = -1;
                for (int j = 0; j < 10; ++j)
                {
                    Mat tmp1 = image[new Rect(sx + r * i, y, w, h)];
                    Mat tmp2 = templ[new Rect(0, h * j, w, h)];
                    double val = MatchImageGF(tmp1, tmp2,rgb);
                    tmp2.Dispose();
                    tmp1.Dispose();

                    if (val > max)
                    {
                        max = val;
                        checkval = j;
                    }
                }
                if (checkval != -1)
                {
                    result += checkval;
                }
                else
                {
                    result += "_";
                }
            }
            if (beginlow)//high character first
            {
                char[] array = result.ToCharArray();
                Array.Reverse(array);
                result = new string(array);
            }
            return result;
        }

        /// <summary>
        /// Drops '_' placeholders and converts the rest: "1_3" gives 13, and "___" or "" gives 0.
        /// Any other non-digit makes Convert.ToInt32 throw FormatException, and a value beyond
        /// Int32 throws OverflowException.
        /// </summary>
        public static int ParseNum(string num)
        {
            string str = num.Replace("_", "");
            if (string.IsNullOrWhiteSpace(str))
            {
                return 0;
            }
            return Convert.ToInt32(str);
        }

        /// <summary>
        /// check if rect is safe to read pixel from image
        /// </summary>
        /// <param name="image"></param>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public static bool isSafeRect(Mat image,int left,int top,int width,int height)
        {
            return isSafeRect(image, new Rect(left, top, width, height));
        }

        /// <summary>
        /// The rect must start at or after the origin and end strictly before the last column and
        /// row, so one that touches the right or bottom edge is rejected. For a 100x50 image,
        /// (90,0,10,10) fails because Right is 100, while (89,0,10,10) passes. Zero width or height
        /// also fails.
        /// </summary>
        public static bool isSafeRect(Mat image,Rect rect)
        {
            if(rect.Left<0)
            {
                return false;
            }
            if(rect.Right>=image.Width)
            {
                return false;
            }
            if(rect.Top<0)
            {
                return false;
            }
            if(rect.Bottom>=image.Height)
            {
                return false;
            }
            if(rect.Width==0)
            {
                return false;
            }
            if(rect.Height==0)
            {
                return false;
            }
            return true;
        }

    }
}
