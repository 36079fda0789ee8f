using System;
using OpenCvSharp;

// OpenCV's windows use GTK 3, which cannot share a process with Mono's WinForms (GTK 2), so the
// vector test opens the kernel window here and reads what this prints.
class Program
{
    static void Main()
    {
        Mat image = new Mat(8, 8, MatType.CV_8UC1, Scalar.Black);
        image[new Rect(4, 0, 4, 8)].SetTo(Scalar.White);
        var vc = new SYREVIK.VectorConvolution(image, 8);
        vc.showKernelImage();
        Cv2.WaitKey(300);
        Console.WriteLine("{0}x{1} {2}", vc.kernelImage.Width, vc.kernelImage.Height, Cv2.GetWindowProperty("kernelImage", WindowPropertyFlags.AutoSize));
    }
}
