/*
 * Classifies each interior pixel of a square grayscale image by the strongest line through its 3x3
 * neighbourhood, then counts how often each type sits next to each other type. The constructor
 * resizes the input to stdsize by stdsize, init sizes the type list and the 10 by 10 tally, and
 * convolution fills both, so init must run before convolution. checkType takes the foreground
 * polarity from the whole image, then scores eight lines through the window with drainAdd and the
 * dir helpers. showKernelImage and ToString render the stored types, and Dispose releases the two
 * Mats.
 */
using System;
using System.Linq;
using System.Text;

using OpenCvSharp;

namespace SYREVIK
{
    public unsafe class VectorConvolution : IDisposable
    {
        /// <summary>
        /// linkTotal[a,b] counts neighbour pairs where a pixel of type a touches one of type b;
        /// each pair is seen from both sides, so the matrix is symmetric.
        /// </summary>
        public int[,] linkTotal;
        public Mat stdimg, kernelImage;
        /// <summary>
        /// One entry per interior pixel in row-major order at (i-1)*(Width-2)+(j-1); with stdSize
        /// 5, the pixel at row 2, column 3 is entry 5.
        /// </summary>
        public kernelInfo[] kernelList;
        public int stdSize;

        /// <summary>
        /// Offsets in the same order as the direction codes of dir(pix, d): 0 is up, then clockwise
        /// to 7, which is up-left.
        /// </summary>
        Point[] neighbours = {
                                new Point( 0, -1),
                                new Point( 1, -1),
                                new Point( 1,  0),
                                new Point( 1,  1),
                                new Point( 0,  1),
                                new Point(-1,  1),
                                new Point(-1,  0),
                                new Point(-1, -1),
                            };

        public VectorConvolution(Mat image, int stdsize, int conv = 3)
        {
            stdSize = stdsize;

            Misc.Dispose(stdimg);
            stdimg = image.Resize(new Size(stdsize, stdsize), 0, 0, InterpolationFlags.Cubic);

            init();

            convolution();
        }

        public void init()
        {
            linkTotal = new int[10, 10];
            // Border pixels lack a full 3x3 window, so only (stdSize-2)^2 kernels exist, for
            // example 900 for stdSize 32.
            kernelList = new kernelInfo[(stdSize - 2) * (stdSize - 2)];
            for (int k = 0; k < kernelList.Count(); k++)
            {
                kernelList[k] = new kernelInfo();
            }
        }

        public int dir(byte* pix, int x, int y)
        {
            // Row stride is the Mat's step, the bytes from one row to the next. pix is the centre
            // pixel, so x and y are relative offsets.
            int linesize = (int)stdimg.Step();
            // Assumes one byte per pixel, so x needs no scaling; using the step covers any row
            // padding.
            int idx = y * linesize + x;
            return pix[idx];
        }

        /// <summary>
        /// Reads the neighbour in direction d, 0 to 7 clockwise from up; any other d leaves dx at 0
        /// and returns the centre pixel itself.
        /// </summary>
        public int dir(byte* pix, int d)
        {
            int dx = 0;
            int linesize = (int)stdimg.Step();

            switch (d)
            {
                case 0: dx = -linesize; break;
                case 1: dx = -linesize + 1; break;
                case 2: dx = 1; break;
                case 3: dx = linesize + 1; break;
                case 4: dx = linesize; break;
                case 5: dx = linesize - 1; break;
                case 6: dx = -1; break;
                case 7: dx = -linesize - 1; break;
            }

            return pix[dx];
        }

        /// <summary>
        /// Only deviations toward the foreground count: with a dark foreground, a value of 30
        /// against a mean of 100 adds -70 while 130 adds nothing; with a light foreground the signs
        /// swap.
        /// </summary>
        public void drainAdd(ref int num, int val, int avgl, bool isForeBlack)
        {
            int d = val - avgl;

            if (isForeBlack)
            {
                if (d < 0)
                {
                    num += d;
                }
            }
            else {
                if (d > 0)
                {
                    num += d;
                }
            }
        }

        public int checkType(int x, int y)
        {
            int linesize = (int)stdimg.Step();
            int idx = y * linesize + x;
            int[] drain = new int[8];
            int max, min;
            int avg = 0;
            int type = 0;

            // Mean of channel 0 over the whole image, used here only to decide which side of it is
            // foreground.
            avg = (int)(stdimg.Sum().Val0 / (stdimg.Width * stdimg.Height));
            int smallsum = 0, bigsum = 0;
            using (var mat = new Mat<byte>(stdimg))
            {
                var indexer = mat.GetIndexer();
                for (int i = 0; i < stdimg.Height; i++)
                {
                    for (int j = 0; j < stdimg.Width; j++)
                    {
                        int value = indexer[i, j];
                        if (value - avg != 0)
                        {
                            if (value - avg > 0) bigsum++;
                            else if (value - avg < 0) smallsum++;
                        }
                    }
                }
            }

            // Fewer pixels below the mean than above means the dark pixels are the minority, and
            // they are taken as the foreground.
            bool isSmallIsBlack = smallsum < bigsum;
            byte* pData = (byte*)stdimg.Data.ToPointer();
            byte* pix = pData + idx;
            max = min = *pix;
            avg = *pix;
            for (int c2 = 0; c2 < 8; c2++)
            {
                max = Math.Max(max, dir(pix, c2));
                min = Math.Min(min, dir(pix, c2));
                avg += dir(pix, c2);
            }
            // Integer mean of the 3x3 window; eight neighbours of 100 around a centre of 90 give
            // 890 / 9 = 98.
            avg /= 9;

            // Each pass adds one pixel to each of eight lines: drain 0 to 2 are the left, middle
            // and right columns, 3 to 5 the top, middle and bottom rows, 6 the diagonal from
            // top-left and 7 the one from bottom-left.
            for (int k = 0; k < 3; k++)
            {
                drainAdd(ref drain[0], dir(pix, -1, -1 + k), avg, isSmallIsBlack);
                drainAdd(ref drain[1], dir(pix, 0, -1 + k), avg, isSmallIsBlack);
                drainAdd(ref drain[2], dir(pix, 1, -1 + k), avg, isSmallIsBlack);
                drainAdd(ref drain[3], dir(pix, -1 + k, -1), avg, isSmallIsBlack);
                drainAdd(ref drain[4], dir(pix, -1 + k, 0), avg, isSmallIsBlack);
                drainAdd(ref drain[5], dir(pix, -1 + k, 1), avg, isSmallIsBlack);
                drainAdd(ref drain[6], dir(pix, -1 + k, -1 + k), avg, isSmallIsBlack);
                drainAdd(ref drain[7], dir(pix, -1 + k, 1 - k), avg, isSmallIsBlack);
            }

            // Ties keep the earlier index because the comparison is strict.
            int maxpos = 0;
            for (int k = 0; k < 8; k++)
            {
                maxpos = (Math.Abs(drain[k]) > Math.Abs(drain[maxpos])) ? k : maxpos;
            }
            // A line under 40 in total deviation is too weak to count, and the window gets type 0
            // or 9 from the sign of that sum and the polarity.
            if (Math.Abs(drain[maxpos]) < 40)
            {
                type = (drain[maxpos] > 0) ? (isSmallIsBlack ? 0 : 9) : (isSmallIsBlack ? 9 : 0);
            }
            else {
                // Otherwise types 1 to 8 name the winning line, one above its drain index.
                type = maxpos + 1;
            }

            // The three columns collapse to type 2 and the three rows to type 5, so only 0, 2, 5,
            // 7, 8 and 9 leave this method, all within linkTotal's 10 by 10 range.
            if (type == 1 || type == 3) type = 2;
            if (type == 4 || type == 6) type = 5;


            return type;
        }

        /// <summary>
        /// The first pass types every interior pixel; the second adds to linkTotal, which only init
        /// zeroes, so calling this again without init doubles the counts.
        /// </summary>
        public void convolution()
        {
            int count = 0;

            for (int i = 1; i < stdimg.Height - 1; i++)
            {
                for (int j = 1; j < stdimg.Width - 1; j++)
                {
                    kernelList[count].type = checkType(j, i);
                    count++;
                }
            }

            for (int i = 1; i < stdimg.Height - 1; i++)
            {
                for (int j = 1; j < stdimg.Width - 1; j++)
                {
                    int fromIndex = (i - 1) * (stdimg.Width - 2) + (j - 1);
                    for (int k = 0; k < 8; k++)
                    {
                        Point pt = neighbours[k];
                        // Only neighbours that are themselves interior have a kernel entry, so
                        // border neighbours are skipped.
                        if ((i + pt.Y > 0) && (i + pt.Y <= stdimg.Height - 2) && (j + pt.X > 0) && (j + pt.X <= stdimg.Width - 2))
                        {
                            int toIndex = (i + pt.Y - 1) * (stdimg.Width - 2) + (j + pt.X - 1);
                            linkTotal[kernelList[fromIndex].type, kernelList[toIndex].type]++;
                        }
                    }
                }
            }
        }

        
        public void showKernelImage()
        {
            Misc.Dispose(kernelImage);
            // Each source pixel becomes a 30 by 30 cell, so row i, column j starts at (j*30,
            // i*30).
            kernelImage = stdimg.Resize(new Size(stdSize * 30, stdSize * 30), 0, 0, InterpolationFlags.Nearest);
            for (int i = 1; i < stdimg.Height - 1; i++)
            {
                for (int j = 1; j < stdimg.Width - 1; j++)
                {
                    int index = (i - 1) * (stdimg.Width - 2) + (j - 1);

                    Point ptMt = new Point(), ptAd = new Point();
                    
                    int cx = 0, cy = 0;
                    cx = j * 30;
                    cy = i * 30;
                    kernelImage.Rectangle(new Rect(cx, cy, 30, 30), new Scalar(40));
                    // The line drawn follows the type: 1 to 3 are vertical at x 5, 15 and 25, 4 to
                    // 6 horizontal at y 5, 15 and 25, 7 runs from the top-left corner and 8 from
                    // the bottom-left; 0 and 9 draw nothing.
                    switch (kernelList[index].type)
                    {
                        case 1:
                            ptMt.X = 5; ptMt.Y =  0;
                            ptAd.X = 5; ptAd.Y = 30;
                            break;
                        case 2:
                            ptMt.X = 15; ptMt.Y =  0;
                            ptAd.X = 15; ptAd.Y = 30;
                            break;
                        case 3:
                            ptMt.X = 25; ptMt.Y =  0;
                            ptAd.X = 25; ptAd.Y = 30;
                            break;
                        case 4:
                            ptMt.X =  0; ptMt.Y =  5;
                            ptAd.X = 30; ptAd.Y =  5;
                            break;
                        case 5:
                            ptMt.X =  0; ptMt.Y = 15;
                            ptAd.X = 30; ptAd.Y = 15;
                            break;
                        case 6:
                            ptMt.X =  0; ptMt.Y = 25;
                            ptAd.X = 30; ptAd.Y = 25;
                            break;
                        case 7:
                            ptMt.X =  0; ptMt.Y =  0;
                            ptAd.X = 30; ptAd.Y = 30;
                            break;
                        case 8:
                            ptMt.X =  0; ptMt.Y = 30;
                            ptAd.X = 30; ptAd.Y =  0;
                            break;
                        default:
                            continue;
                    }
                    ptMt.X += cx; ptMt.Y += cy;
                    ptAd.X += cx; ptAd.Y += cy;
                    kernelImage.Line(ptMt, ptAd, new Scalar(255));
                }
            }
            Cv2.ImShow("kernelImage", kernelImage);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // All serves only to visit every kernel, as the lambda returns true each time; each
            // type is one digit, so the string has one character per kernel in row-major order.
            kernelList.All(knl =>
            {
                sb.Append(knl.type.ToString("D1"));
                return true;
            });
            return sb.ToString();
        }


        public void Dispose()
        {
            Misc.Dispose(stdimg);
            Misc.Dispose(kernelImage);
        }
    }
}
