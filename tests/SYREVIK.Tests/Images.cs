/*
 * Makes the images for the matcher tests: grey sprites worked out from their coordinates, black
 * BGR frames to paste them into, and PNG files saved for use as templates. Parse turns a finished
 * frame into the ParseImageSet that MatchManager.Match and rating read. A test typically builds a
 * frame with Frame and Put, saves templates with Save, then passes Parse's result to the matcher.
 */
using System.IO;
using OpenCvSharp;

namespace SYREVIK.Tests
{
    /// <summary>Frames and sprites that the image tests draw.</summary>
    static class Images
    {
        /// <summary>A grey sprite whose every pixel is worked out from x, y and seed.</summary>
        public static Mat Sprite(int width, int height, int seed)
        {
            Mat sprite = new Mat(height, width, MatType.CV_8UC1);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    sprite.Set<byte>(y, x, (byte)(40 + (x * seed + y * 31 + x * y * 7) % 200));
            return sprite;
        }

        public static Mat Colour(Mat sprite)
        {
            // Turns a one-channel grey image into three-channel BGR with all three channels equal.
            return sprite.CvtColor(ColorConversionCodes.GRAY2BGR);
        }

        /// <summary>A black BGR frame.</summary>
        public static Mat Frame(int width = 200, int height = 150)
        {
            return new Mat(height, width, MatType.CV_8UC3, Scalar.Black);
        }

        public static void Put(Mat frame, Mat image, int x, int y)
        {
            // The region shares memory with frame, so CopyTo writes straight into the frame; the
            // rectangle must lie inside it, and a grey image is first converted when the frame has
            // three channels.
            using (Mat roi = frame[new Rect(x, y, image.Width, image.Height)])
            {
                (image.Channels() == frame.Channels() ? image : Colour(image)).CopyTo(roi);
            }
        }

        public static ParseImageSet Parse(Mat frame)
        {
            ParseImageSet images = new ParseImageSet();
            // Create is given the frame's size before parseImage is called on the same frame.
            images.Create(frame.Size());
            images.parseImage(frame, 124);
            return images;
        }

        public static string Save(string dir, string name, Mat image)
        {
            string path = Path.Combine(dir, name);
            // ImWrite picks the encoding from the file extension, so the ".png" names used by the
            // tests give PNG files.
            Cv2.ImWrite(path, image);
            return path;
        }
    }
}
