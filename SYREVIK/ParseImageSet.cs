/*
 * Keeps one reusable set of OpenCV planes made from a BGR frame: a colour copy, gray, binary,
 * thresholded and full-range channels, and HSV. Create allocates every buffer at one size,
 * parseImage replaces them from a new frame, and getImage picks one by SourceImageType. Create
 * must run before parseImage, which disposes the current buffers directly.
 */
using System;
using System.Linq;

using OpenCvSharp;

using System.Collections.Generic;

namespace SYREVIK {
    public class ParseImageSet : IDisposable {
        /// <summary>
        /// R, G and B are thresholded channel planes; R256, G256 and B256 stay full range.
        /// </summary>
        public Mat RGB, GRAY, BINARY, R, G, B, HSV;
        public Mat R256, G256, B256;

        /// <summary>
        /// Releases the previous set and allocates every plane at one size, so getImage returns
        /// sized Mats before the first parse.
        /// </summary>
        public void Create(Size size) {
            Misc.Dispose(RGB);
            Misc.Dispose(GRAY);
            Misc.Dispose(BINARY);
            Misc.Dispose(R);
            Misc.Dispose(G);
            Misc.Dispose(B);
            Misc.Dispose(HSV);
            Misc.Dispose(R256);
            Misc.Dispose(G256);
            Misc.Dispose(B256);
            RGB = new Mat(size, MatType.CV_8UC3);
            GRAY = new Mat(size, MatType.CV_8UC1);
            BINARY = new Mat(size, MatType.CV_8UC1);
            R = new Mat(size, MatType.CV_8UC1);
            G = new Mat(size, MatType.CV_8UC1);
            B = new Mat(size, MatType.CV_8UC1);
            HSV = new Mat(size, MatType.CV_8UC3);
            R256 = new Mat(size, MatType.CV_8UC1);
            G256 = new Mat(size, MatType.CV_8UC1);
            B256 = new Mat(size, MatType.CV_8UC1);
        }

        /// <summary>
        /// Video and ExtraVideo channel types share the full-range planes; values without a case
        /// return RGB.
        /// </summary>
        public Mat getImage(SourceImageType type) {
            switch (type) {
                case SourceImageType.RGB:
                    return RGB;
                case SourceImageType.GRAY:
                    return GRAY;
                case SourceImageType.BINARY:
                    return BINARY;
                case SourceImageType.R:
                    return R;
                case SourceImageType.G:
                    return G;
                case SourceImageType.B:
                    return B;
                case SourceImageType.R256:
                case SourceImageType.VideoR:
                case SourceImageType.ExtraVideoR:
                    return R256;
                case SourceImageType.G256:
                case SourceImageType.VideoG:
                case SourceImageType.ExtraVideoG:
                    return G256;
                case SourceImageType.B256:
                case SourceImageType.VideoB:
                case SourceImageType.ExtraVideoB:
                    return B256;
                default:
                    return RGB;
            }
        }
        
        public void parseImage(Mat master, double binThres) {
            master.CopyTo(RGB);

            GRAY.Dispose();
            GRAY = RGB.CvtColor(ColorConversionCodes.BGR2GRAY);

            BINARY.Dispose();
            BINARY = GRAY.Threshold(binThres, 255, ThresholdTypes.Binary);

            // Split follows OpenCV's BGR order, so index 0 is blue and 2 is red.
            Mat[] b = RGB.Split();
            B256.Dispose();
            G256.Dispose();
            R256.Dispose();
            B256 = b[0];
            G256 = b[1];
            R256 = b[2];
            // A four-channel frame, such as one from a 32bpp ARGB bitmap, splits into four planes;
            // the fourth is dropped.
            if (b.Count() > 3) {
                b[3].Dispose();
            }

            B.Dispose();
            G.Dispose();
            R.Dispose();
            // Must follow the split, since it thresholds the new full-range planes; at 124, a
            // value of 125 becomes 255 and 124 becomes 0.
            R = R256.Threshold(binThres, 255, ThresholdTypes.Binary);
            G = G256.Threshold(binThres, 255, ThresholdTypes.Binary);
            B = B256.Threshold(binThres, 255, ThresholdTypes.Binary);

            HSV.Dispose();
            // The _FULL conversion spreads hue over 0 to 255.
            HSV = RGB.CvtColor(ColorConversionCodes.BGR2HSV_FULL);
        }

        public void DisposeImage() {
            Misc.Dispose(RGB);
            Misc.Dispose(GRAY);
            Misc.Dispose(BINARY);
            Misc.Dispose(R);
            Misc.Dispose(G);
            Misc.Dispose(B);
            Misc.Dispose(HSV);
            Misc.Dispose(R256);
            Misc.Dispose(G256);
            Misc.Dispose(B256);
        }

        public void Dispose() {
            DisposeImage();
        }
    }
}
