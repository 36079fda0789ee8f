/*
 * Turns strings and image regions into short text fingerprints. Each buildHash overload packs its
 * input into bytes, runs HMAC-SHA1 with the same constant key and encodes the digest with Base32.
 * The region overloads cut a sub-Mat, hash it and dispose it. VectorMatcher holds named reference
 * strings and finds the one that best agrees with a query under any cyclic shift, reporting it as
 * a VectorMatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using utils;

namespace SYREVIK
{
    using OpenCvSharp;
    using System.Security.Cryptography;

    public class Utils
    {
        /// <summary>
        /// Hashes the UTF-8 bytes of src; equal strings give equal output, so results can be
        /// compared directly.
        /// </summary>
        public static string buildHash(string src)
        {
            string key = "HMAC_KEY_PLACEHOLDER";
            using (HMACSHA1 myhmacsha1 = new HMACSHA1(System.Text.Encoding.UTF8.GetBytes(key)))
            {
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(src);
                var res = myhmacsha1.ComputeHash(byteArray);
                myhmacsha1.Clear();
                return Base32.ToBase32String(res);
            }
        }

        public static string buildHash(Mat image, int left, int top, int width, int height)
        {
            // The Rect indexer gives a view into image rather than a copy, and the view is
            // disposed after hashing.
            Mat tmp = image[new Rect(left, top, width, height)];
            string result = buildHash(tmp);
            tmp.Dispose();
            return result;
        }

        /// <summary>
        /// Packs a binary image into bits, column by column (x outer, y inner), least significant
        /// bit first. A bit is set only when the pixel equals 255; every other value gives 0. A
        /// transposed image therefore hashes differently. The image is read as single-channel
        /// bytes; if it can't be read, the result is null.
        /// </summary>
        public static string buildHash(Mat image)
        {
            Rect rect = new Rect(0, 0, image.Width, image.Height);
            // The size rounds down, and only completed bytes are stored: a 10x10 image gives 100
            // bits, 12 full bytes are kept and the last 4 bits are dropped.
            byte[] buffer = new byte[(rect.Width * rect.Height) / 8];
            byte bit = 0;
            int idx = 0;
            byte bits = 0;
            try
            {
                Scalar white = new Scalar(255);
                Mat<byte> ystrideIdx = new Mat<byte>(image);
                MatIndexer<byte> idxY = ystrideIdx.GetIndexer();
                for (int x = 0; x < rect.Width; ++x)
                {
                    for (int y = 0; y < rect.Height; y++)
                    {
                        if (x < rect.Width &&
                            (Scalar)idxY[y, x] == white)
                        {
                            bits |= (byte)(1 << bit);
                        }
                        // bit cycles from 0 to 7, and after every eighth pixel the byte is stored.
                        // Example: pixels 255, 0, 255 and then five zeros give 0b00000101 = 5.
                        bit = (byte)((bit + 1) % 8);
                        if (bit == 0)
                        {
                            buffer[idx] = bits;
                            bits = 0;
                            idx++;
                        }
                    }
                }
                ystrideIdx.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception = {0}\r\n{1}", ex.Message, ex.StackTrace);
                return null;
            }
            string key = "HMAC_KEY_PLACEHOLDER";
            using (HMACSHA1 myhmacsha1 = new HMACSHA1(System.Text.Encoding.UTF8.GetBytes(key)))
            {
                var res = myhmacsha1.ComputeHash(buffer);
                myhmacsha1.Clear();
                return Base32.ToBase32String(res);
            }
        }

        public static string buildHash256(Mat image, int left, int top, int width, int height)
        {
            Mat tmp = image[new Rect(left, top, width, height)];
            string result = buildHash256(tmp);
            tmp.Dispose();
            return result;
        }

        /// <summary>
        /// One byte per pixel is taken in row order, so the image is expected to be
        /// single-channel 8-bit. The digest is the same keyed HMAC-SHA1 as the other overloads. If
        /// a pixel can't be read, the result is null.
        /// </summary>
        public static string buildHash256(Mat image)
        {
            Rect rect = new Rect(0, 0, image.Width, image.Height);
            // One byte per pixel, so a 20x10 image gives 200 bytes.
            byte[] buffer = new byte[(rect.Width * rect.Height)];
            try
            {
                int len = buffer.Length;
                for (int i = 0; i < len; ++i)
                {
                    // Flat index i maps to row i / Width, column i % Width.
                    buffer[i] = image.Get<byte>(i / rect.Width, i % rect.Width);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception = {0}\r\n{1}", ex.Message, ex.StackTrace);
                return null;
            }
            string key = "HMAC_KEY_PLACEHOLDER";
            using (HMACSHA1 myhmacsha1 = new HMACSHA1(System.Text.Encoding.UTF8.GetBytes(key)))
            {
                var res = myhmacsha1.ComputeHash(buffer);
                myhmacsha1.Clear();
                return Base32.ToBase32String(res);
            }
        }
    }


    /// <summary>
    /// A named reference string that VectorMatcher compares character by character against queries.
    /// </summary>
    [Serializable]
    public class VectorData
    {
        public string name;//标签名称
        public string data;//存储的字符数据
        public VectorData()
        {

        }
        public VectorData(string name, string data)
        {
            this.name = name;
            this.data = data;
        }
    }

    /// <summary>
    /// The result of VectorMatcher.match: the best entry's name and data, and rate as the share of
    /// matching characters, in [0, 1].
    /// </summary>
    [Serializable]
    public class VectorMatch
    {
        public string name;
        public string data;
        public double rate;
        public VectorMatch()
        {

        }
        public VectorMatch(string name, string data, double rate)
        {
            this.name = name;
            this.rate = rate;
            this.data = data;
        }
    }

    /// <summary>
    /// Entries keep insertion order, and duplicates are allowed. On equal scores the earliest entry
    /// wins.
    /// </summary>
    [Serializable]
    public class VectorMatcher
    {
        public List<VectorData> vdlist = new List<VectorData>();
        public VectorMatcher()
        {

        }
        public VectorMatcher(VectorData[] list)
        {
            vdlist.AddRange(list);
        }
        public void Add(VectorData data)
        {
            vdlist.Add(data);
        }

        /// <summary>
        /// Finds the best agreement of two equal-length strings over every cyclic shift: at shift
        /// i, character (i + j) mod n of vecdat1 is compared with character j of vecdat2. The
        /// result is the best count divided by n, and unequal or empty strings score 0. Example:
        /// "abcd" against "cdab" matches fully at shift 2, giving 1.
        /// </summary>
        private double match(string vecdat1, string vecdat2)
        {
            if (vecdat1.Length != vecdat2.Length || vecdat1.Length == 0)
            {
                return 0;
            }

            double maxcnt = 0;
            double errcntMax = vecdat1.Length;

            for (int i = 0; i < vecdat1.Length; ++i)
            {
                double errcnt = 0;
                double cmpcnt = 0;
                for (int j = 0; j < vecdat1.Length; ++j)
                {
                    int pos = (i + j) % vecdat1.Length;
                    if (vecdat1[pos] == vecdat2[j])
                    {
                        cmpcnt++;
                    }
                    else
                    {
                        errcnt++;
                        // Pruning: once the errors exceed n minus the best count so far, this
                        // shift cannot beat it, so the inner loop stops.
                        if (errcnt > errcntMax)
                        {
                            break;
                        }
                    }
                }
                if (cmpcnt > maxcnt)
                {
                    maxcnt = cmpcnt;
                    // A perfect shift ends the search early.
                    if (maxcnt == vecdat1.Length)
                    {
                        break;
                    }
                    else
                    {
                        errcntMax = vecdat1.Length - maxcnt;
                    }
                }
            }
            return maxcnt / vecdat1.Length;
        }

        /// <summary>
        /// Scores vecdat against every entry and keeps the first highest rate. With an empty list,
        /// name and data are null. If the best rate is strictly above threshold, that entry is
        /// returned; otherwise they are empty strings with rate 0. Since maxRate starts at 0, an
        /// entry scoring 0 is never picked.
        /// </summary>
        public VectorMatch match(string vecdat, double threshold = 0)
        {
            VectorMatch result = new VectorMatch();
            result.name = null;
            result.data = null;
            result.rate = 0;
            if (vdlist.Count() == 0)
            {
                return result;
            }
            //find index of max rate
            int index = 0;
            double maxRate = 0;
            for (int i = 0; i < vdlist.Count(); ++i)
            {
                double rate = match(vdlist[i].data, vecdat);
                if (rate > maxRate)
                {
                    maxRate = rate;
                    index = i;
                }
            }
            if (maxRate > threshold)
            {
                result.name = vdlist[index].name;
                result.data = vdlist[index].data;
                result.rate = maxRate;
            }
            else
            {
                result.name = "";
                result.data = "";
                result.rate = 0;
            }
            return result;
        }
    }

    public class kernelInfo
    {
        public int type;
    }
}
