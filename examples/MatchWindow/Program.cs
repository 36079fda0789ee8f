using System;
using SYREVIK;

// mono bin/MatchWindow.exe WINDOW_ID TEMPLATE.png
// Captures the window (an X window id, as xwininfo prints it), looks for the template in the
// captured frame and prints each place it matched as x,y inside the window.
class Program
{
    static void Main(string[] args)
    {
        IntPtr hWnd = new IntPtr(Convert.ToInt64(args[0], 16));
        ScreenCapture capture = new ScreenCapture();
        capture.SetWnd(hWnd);
        TargetApp app = capture.GetTargetApp();
        capture.SetCaptureConfig(new CaptureConfig { Width = app.Width, Height = app.Height });
        capture.Capture();

        using (MatchManager<int> manager = new MatchManager<int>())
        {
            // An Area node: the template is searched for over the whole frame.
            manager.AddImage(0, 1, ClipEvalType.ClipImage, args[1], SourceImageType.GRAY,
                new System.Drawing.Rectangle(0, 0, capture.Width, capture.Height), 1, 0.9);
            manager.images = capture.images;
            foreach (var p in MiscCv.PtGroupUp(manager.GetMatchImageRate(manager.GetMatchImage(1)), 10))
            {
                Console.WriteLine("{0},{1}", p.X, p.Y);
            }
        }
    }
}
