/*
 * Grabs a window's pixels each frame and crops a region whose corner is either fixed or found by a
 * colour search. It scales the crop by reduction and hands it to a ParseImageSet, which builds
 * colour, gray, binary and HSV planes from it. SetWnd has to run first, because it picks the
 * captured window and creates the TargetApp that init reads. SetCaptureConfig then sets the crop
 * size and mode and requests a corner search. Capture and CaptureScan share one path: grab a
 * bitmap from the window DC or the screen, convert it to a Mat, update the corner when due, then
 * masterUp crops it into the images buffers.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.IO;
using Win32API;
using utils;

using OpenCvSharp;
using OpenCvSharp.Extensions;
using Size = OpenCvSharp.Size;
using Point = System.Drawing.Point;

namespace SYREVIK {
    /// <summary>
    /// Selects how the capture corner and captured window are found; SetWnd, Capture, CaptureScan
    /// and SetCaptureConfig switch on it.
    /// </summary>
    public enum BaseType {
        [LabeledEnum("固定")]
        ClientFixed = 1,
        [LabeledEnum("右上探索")]
        WebGameStanderd = 2,
        [LabeledEnum("右上探索２値")]
        WebGameStanderdBin = 3,
        [LabeledEnum("Unity")]
        UnityWindow = 4,
        [LabeledEnum("右下探索")]
        WebBottomLeft = 5,
        [LabeledEnum("Nox")]
        NoxWindow = 6,
        [LabeledEnum("BlueStacks")]
        BlueStacks = 7,
    }

    public enum SourceImageType {
        RGB = 1,
        GRAY = 2,
        BINARY = 3,
        R = 4,
        G = 5,
        B = 6,
        HSV = 7,
        R256 = 8,
        G256 = 9,
        B256 = 10,
        None = 0,
        Video = 11,
        VideoR = 12,
        VideoG = 13,
        VideoB = 14,
        ExtraVideoR = 15,
        ExtraVideoG = 16,
        ExtraVideoB = 17
    }

    public class ScreenCapture : IDisposable {
        // サーチ対象となるウィンドウ
        TargetApp targetApp = null;
        /// <summary>
        /// Replaced wholesale by SetCaptureConfig, which may edit the passed object before storing
        /// it.
        /// </summary>
        CaptureConfig captureConfig = new CaptureConfig();

        /// <summary>
        /// hFirstWnd is the window handed to SetWnd and checked for liveness; hWnd is the one
        /// captured, for UnityWindow the child under the search point.
        /// </summary>
        IntPtr hFirstWnd = IntPtr.Zero;
        IntPtr hWnd = IntPtr.Zero;

        public ParseImageSet images = null;
        /// <summary>
        /// Reduced canvas size set by init; every frame handed to the images set is padded to it.
        /// </summary>
        public int Width = 0;
        public int Height = 0;
        int lastWidth = 0;
        int lastHeight = 0;

        /// <summary>
        /// When true, pixels are copied from the screen at the target's position instead of from
        /// the window's own DC.
        /// </summary>
        public bool IsForceCapture = false;
        bool isResize = false;
        /// <summary>
        /// Threshold passed to parseImage for the gray and per-channel binary planes and for the
        /// binarized corner search.
        /// </summary>
        double BinaryThreshold = 124;

        // previous capture image
        private Bitmap captureBmp = null;
        private Graphics captureBmpGraphics = null;
        /// <summary>
        /// Left and Top hold the corner inside the captured bitmap, Width and Height the crop size
        /// before reduction; 800 by 600 applies until SetCaptureConfig copies the size from the
        /// config.
        /// </summary>
        private Rect captureRect = new Rect(0, 0, 800, 600);
        /// <summary>
        /// Requests one corner search on the next Capture; set by SetCaptureConfig and after a
        /// resize has settled.
        /// </summary>
        bool doScan = false;

        public ScreenCapture() {
            images = new ParseImageSet();
        }

        public IntPtr GetWnd() {
            return hFirstWnd;
        }

        public IntPtr GetTargetWnd() {
            return hWnd;
        }

        /// <summary>
        /// Must run before anything that calls init, which reads targetApp. For UnityWindow the
        /// captured window is whichever one lies under searchStartX, searchStartY of the client
        /// area once the target is brought to the front; other types capture the given window.
        /// </summary>
        public void SetWnd(IntPtr hwnd) {
            hFirstWnd = hwnd;

            if (captureConfig.baseType == BaseType.UnityWindow) {
                Win32API.user32.POINT p;
                p.X = captureConfig.searchStartX;
                p.Y = captureConfig.searchStartY;
                Win32API.user32.ClientToScreen(hFirstWnd, ref p);
                // UnityWindowの場合は、画面の相対座標を起点にパートを取得する。
                // わざわざ確認したことは無いが、別ウィンドウは邪魔になるのでアクティブにしておく。
                Win32API.user32.SetForegroundWindow(hFirstWnd);
                Thread.Sleep(40);
                hWnd = Win32API.user32.WindowFromPoint(p);
            } else if (captureConfig.baseType == BaseType.NoxWindow) {
                // Noxの場合は親ウィンドウを使用する
                hWnd = hwnd;
            } else if (captureConfig.baseType == BaseType.BlueStacks) {
                // BlueStacks場合は親ウィンドウを使用する
                hWnd = hwnd;
            }
            else {
                hWnd = hwnd;
            }
            // A fresh TargetApp per call, bound to the captured window, after which init rebuilds
            // the buffers against it.
            targetApp = new TargetApp();
            targetApp.hWnd = hWnd;
            init();
        }

        public TargetApp GetTargetApp() {
            return targetApp;
        }

        public bool IsAlive() {
            return Win32API.user32.IsWindow(hFirstWnd);
        }

        private Mat getImage(SourceImageType type) {
            return images.getImage(type);
        }

        /// <summary>
        /// Rebuilds the image buffers at the current size without requesting a new corner search.
        /// </summary>
        public void reset() {
            init();
        }

        /// <summary>
        /// Discards and reallocates every plane at the crop size times reduction; OpenCvSharp's
        /// Size truncates, so 800 by 600 at 0.75 gives 600 by 450, and 801 gives 600. lastWidth and
        /// lastHeight take the target's size, so a frame of that size does not count as a resize.
        /// </summary>
        void init() {
            images.DisposeImage();
            Size size = new Size(captureRect.Width * captureConfig.reduction, captureRect.Height * captureConfig.reduction);
            images.Create(size);
            Width = size.Width;
            Height = size.Height;
            lastWidth = targetApp.Width;
            lastHeight = targetApp.Height;
        }

        /// <summary>
        /// Grabs one frame and refreshes images. Returns true when no window is set and after a
        /// logged exception, false when the window is gone, no bitmap was grabbed, or a size change
        /// is still settling.
        /// </summary>
        public bool Capture() {
            if (hFirstWnd == IntPtr.Zero)
                return true;
            if (!Win32API.user32.IsWindow(hFirstWnd)) {
                return false;
            }

            if (captureConfig.baseType == BaseType.UnityWindow) {
                // For UnityWindow the flag under id is raised again on each call while hWnd is
                // still a window; once IsExpire reports it lapsed, SetWnd resolves the child
                // window again.
                string id = LiveNamedFlag.UniqueName();
                // 何故かウィンドウが検出できなくなる場合があるので対応
                if (Win32API.user32.IsWindow(hWnd))
                    LiveFlagGeneric<string>.Rise(id, 10000);
                if (LiveFlagGeneric<string>.IsExpire(id)) {
                    SetWnd(hFirstWnd);
                }
            }

            Bitmap mem = null;
            Mat source = null;

            try {
                if (IsForceCapture) {
                    mem = CaptureWindowForce(hWnd);
                } else {
                    mem = CaptureWindow(hWnd);
                }
                // mem is the cached captureBmp and stays owned by this class; only the Mat
                // converted from it is disposed below.
                if (mem == null)
                    return false;

                String lifeId = LiveNamedFlag.UniqueName();

                source = BitmapConverter.ToMat(mem);
                // A size change sets isResize and raises a flag under lifeId; until IsExpire
                // reports it lapsed, each frame returns false without touching the images.
                if (source.Width != lastWidth || source.Height != lastHeight) {
                    isResize = true;
                    LiveFlagGeneric<string>.Rise(lifeId, 1000);
                    lastWidth = source.Width;
                    lastHeight = source.Height;
                }
                if (isResize) {
                    if (LiveFlagGeneric<string>.IsExpire(lifeId)) {
                        // After the delay the buffers are rebuilt for the current config and a
                        // corner search is forced.
                        init();
                        doScan = true;
                        isResize = false;
                    } else {
                        return false;
                    }
                }

                // Runs once per request, so the corner found here is reused for every later frame.
                if (doScan) {
                    doScan = false;
                    switch (captureConfig.baseType) {
                    case BaseType.ClientFixed:
                        captureRect.Left = 0;
                        captureRect.Top = 0;
                        break;
                    case BaseType.WebGameStanderd:
                        Rect r = new Rect();
                        // A failed search leaves r at 0,0, so the corner becomes just the offsets.
                        SearchBasePosLeft(source, ref r);
                        captureRect.Left = r.Left + captureConfig.offsetX;
                        captureRect.Top = r.Top + captureConfig.offsetY;
                        break;
                    case BaseType.WebGameStanderdBin:
                        // Searches a binarized copy of the whole frame at its own size, so the
                        // corner is read from black and white pixels; the copy is disposed after
                        // use.
                        ParseImageSet img = new ParseImageSet();
                        img.Create(source.Size());
                        img.parseImage(source, BinaryThreshold);
                        r = new Rect();
                        SearchBasePosLeft(img.BINARY, ref r);
                        captureRect.Left = r.Left + captureConfig.offsetX;
                        captureRect.Top = r.Top + captureConfig.offsetY;
                        img.Dispose();
                        break;
                    case BaseType.UnityWindow:
                        captureRect.Left = 0;
                        captureRect.Top = 0;
                        break;
                    case BaseType.WebBottomLeft:
                        r = new Rect();
                        if (SearchBasePosLeft(source, ref r, false)) {
                            captureRect.Left = r.Left + captureConfig.offsetX;
                            // The downward search yields the first background row below the
                            // region, so subtracting the config height makes the crop end just
                            // above it: with r.Top 500, offsetY 0 and Height 400, the corner top
                            // is 100.
                            captureRect.Top = r.Top + captureConfig.offsetY - captureConfig.Height;
                        }
                        break;
                    case BaseType.NoxWindow:
                        captureRect.Left = captureConfig.offsetX;
                        captureRect.Top = captureConfig.offsetY;
                        break;
                    // The child window of class BlueStacksApp sets the corner: its screen top-left
                    // converted to hWnd's client coordinates.
                    case BaseType.BlueStacks:
                        // ウィンドウ位置は見つかったウィンドウのScreenを起点に左上から。
                        IntPtr hGLWnd = Win32API.user32helper.EnumWindow(hWnd, "BlueStacksApp", null);
                        Win32API.user32.RECT glwndRect = new Win32API.user32.RECT();
                        Win32API.user32.GetWindowRect(hGLWnd, ref glwndRect);
                        Win32API.user32.POINT p = new Win32API.user32.POINT();
                        p.X = glwndRect.Left;
                        p.Y = glwndRect.Top;
                        Win32API.user32.ScreenToClient(hWnd, ref p);
                        captureRect.Left = p.X;
                        captureRect.Top = p.Y;
                        break;
                    }
                }

                masterUp(source);
            } catch (Exception e) {
                Console.WriteLine("Exception = {0}\r\n{1}", e.Message, e.StackTrace);
            } finally {
                Misc.Dispose(source);
            }
            return true;
        }

        // 並列処理用。画像を取得して抽出するまで
        public void CaptureScan() {
            // Unlike Capture, it re-resolves the UnityWindow child, rebuilds the buffers and
            // reruns the corner search on each call, and returns nothing. Nox and BlueStacks use
            // 0,0 here, and ClientFixed has no case, so its corner stays as it was.
            if (!Win32API.user32.IsWindow(hFirstWnd)) {
                return;
            }

            if (captureConfig.baseType == BaseType.UnityWindow) {
                SetWnd(hFirstWnd);
            }

            Bitmap mem = null;
            Mat source = null;

            try {
                if (IsForceCapture) {
                    mem = CaptureWindowForce(hWnd);
                } else {
                    mem = CaptureWindow(hWnd);
                }
                if (mem == null)
                    return;

                String lifeId = LiveNamedFlag.UniqueName();

                source = BitmapConverter.ToMat(mem);
                // Only records the new size and raises the flag; isResize is left for Capture to
                // act on.
                if (source.Width != lastWidth || source.Height != lastHeight) {
                    isResize = true;
                    LiveFlagGeneric<string>.Rise(lifeId, 1000);
                    lastWidth = source.Width;
                    lastHeight = source.Height;
                }

                // Rebuilding here keeps the planes sized to the current config without the resize
                // delay.
                init();

                switch (captureConfig.baseType) {
                case BaseType.WebGameStanderd:
                    Rect r = new Rect();
                    SearchBasePosLeft(source, ref r);
                    captureRect.Left = r.Left + captureConfig.offsetX;
                    captureRect.Top = r.Top + captureConfig.offsetY;
                    break;
                case BaseType.WebGameStanderdBin:
                    ParseImageSet img = new ParseImageSet();
                    img.Create(source.Size());
                    img.parseImage(source, BinaryThreshold);
                    r = new Rect();
                    SearchBasePosLeft(img.BINARY, ref r);
                    captureRect.Left = r.Left + captureConfig.offsetX;
                    captureRect.Top = r.Top + captureConfig.offsetY;
                    img.Dispose();
                    break;
                case BaseType.UnityWindow:
                    captureRect.Left = 0;
                    captureRect.Top = 0;
                    break;
                case BaseType.WebBottomLeft:
                    r = new Rect();
                    // If nothing is found the previous corner is kept.
                    if (SearchBasePosLeft(source, ref r, false)) {
                        captureRect.Left = r.Left + captureConfig.offsetX;
                        captureRect.Top = r.Top + captureConfig.offsetY - captureConfig.Height;
                    }
                    break;
                case BaseType.NoxWindow:
                    captureRect.Left = 0;
                    captureRect.Top = 0;
                    break;
                case BaseType.BlueStacks:
                    captureRect.Left = 0;
                    captureRect.Top = 0;
                    break;
                }

                masterUp(source);
            } catch (Exception e) {
                Console.WriteLine("Exception = {0}\r\n{1}", e.Message, e.StackTrace);
            } finally {
                Misc.Dispose(source);
            }
        }

        public int ScreenLeft {
            get { return targetApp.ScreenOffset().X; }
        }
        public int ScreenTop {
            get { return targetApp.ScreenOffset().Y; }
        }
        public int TargetLeft {
            get { return captureRect.Left; }
        }
        public int TargetTop {
            get { return captureRect.Top; }
        }

        /// <summary>
        /// Crops master at the corner, scales the crop by reduction and copies it into the top-left
        /// of a black Width x Height canvas, so short crops are padded with black.
        /// </summary>
        private void masterUp(Mat master) {
            Rect r = new Rect();
            switch (captureConfig.baseType) {
            case BaseType.ClientFixed:
                // ClientFixed crops from the frame's own origin, limited by the frame size.
                r = new Rect(0, 0, Math.Min(master.Width, captureRect.Width), Math.Min(master.Height, captureRect.Height));
                break;
            default:
                // Other types crop from the corner, clamped to the target's size: with a target
                // 1000 wide, corner left 300 and crop width 800, the width is min(700, 800) = 700;
                // a corner past the right edge gives 0.
                r = new Rect(
                    TargetLeft,
                    TargetTop,
                    Math.Min(Math.Max(0, targetApp.Width - TargetLeft), captureRect.Width),
                    Math.Min(Math.Max(0, targetApp.Height - TargetTop), captureRect.Height)
                    );
                break;
            }

            // An empty crop leaves images holding the previous frame.
            if (r.Width == 0 || r.Height == 0) {
                return;
            }

            // A view into master; the resize below truncates like init, so at reduction 0.5 a 700
            // by 600 crop becomes 350 by 300.
            Mat localCaptured = master[r];
            // 縮小率に合わせて切り出した画像を縮める
            Cv2.Resize(localCaptured, localCaptured, new Size(r.Width * captureConfig.reduction, r.Height * captureConfig.reduction));

            // TargetとなるMatを作成
            Mat captured = new Mat(new Size(Width, Height), localCaptured.Type(), new Scalar(0, 0, 0));

            // With a 400-wide canvas, a 350-wide crop fills this ROI and leaves the right 50
            // columns black.
            Mat dstSubImg = captured[new Rect(0, 0, localCaptured.Width, localCaptured.Height)];
            localCaptured.CopyTo(dstSubImg);
            dstSubImg.Dispose();

            // parseImage copies the canvas into RGB, so the canvas can be disposed right after.
            images.parseImage(captured, BinaryThreshold);
            captured.Dispose();
            localCaptured.Dispose();
        }

        /// <summary>
        /// Copies the target's client area from the screen into the cached bitmap. Returns null for
        /// a zero-size window or client rect and after a logged exception; otherwise it returns
        /// captureBmp itself.
        /// </summary>
        private Bitmap CaptureWindowForce(IntPtr hWnd) {
            try {
                Win32API.user32.RECT rc;
                rc = new Win32API.user32.RECT();
                Win32API.user32.GetWindowRect(hWnd, ref rc);
                Win32API.user32.RECT rect;
                rect = new Win32API.user32.RECT();
                Win32API.user32.GetClientRect(hWnd, ref rect);

                // 検出漏れがあるとRect[0]で帰ってきて検出できないので、ウィンドウではありえないサイズで除外。
                if (rc.Right - rc.Left == 0 || rc.Bottom - rc.Top == 0 || rect.Right == 0 || rect.Bottom == 0) {
                    return null;
                }

                // From here rect holds the target's client offset in Left and Top and its width
                // and height in Right and Bottom.
                rect.Left = targetApp.ClientOffset().X;
                rect.Top = targetApp.ClientOffset().Y;
                rect.Right = targetApp.Width;
                rect.Bottom = targetApp.Height;

                // The cached bitmap is kept while the target size is unchanged and rebuilt when it
                // changes.
                if (captureBmp == null || captureBmp.Width != rect.Right || captureBmp.Height != rect.Bottom) {
                    if (captureBmp != null) {
                        Misc.Dispose(captureBmpGraphics);
                        Misc.Dispose(captureBmp);
                    }
                    captureBmp = new Bitmap(rect.Right, rect.Bottom, PixelFormat.Format32bppArgb);
                }
                captureBmpGraphics = Graphics.FromImage(captureBmp);

                Win32API.user32.POINT p;
                p = new Win32API.user32.POINT();
                // クライアント領域の位置を取得
                p.X = rect.Left;
                p.Y = rect.Top;
                // Converts the client offset to a screen point, the origin for CopyFromScreen.
                Win32API.user32.ClientToScreen(hWnd, ref p);
                captureBmpGraphics.CopyFromScreen(new Point(p.X, p.Y), new Point(0, 0), captureBmp.Size, CopyPixelOperation.SourceCopy);
                captureBmpGraphics.Dispose();
                captureBmpGraphics = null;
            } catch (Exception e) {
                Console.WriteLine("Exception = {0}\r\n{1}", e.Message, e.StackTrace);
                return null;
            }
            return captureBmp;
        }

        /// <summary>
        /// Same screen-copy path as CaptureWindowForce, except that a size change releases the
        /// cached graphics and bitmap through Misc.Dispose.
        /// </summary>
        private Bitmap CaptureWindowForceO(IntPtr hWnd) {
            try {
                Win32API.user32.RECT rc;
                rc = new Win32API.user32.RECT();
                Win32API.user32.GetWindowRect(hWnd, ref rc);
                Win32API.user32.RECT rect;
                rect = new Win32API.user32.RECT();
                Win32API.user32.GetClientRect(hWnd, ref rect);
                if (rc.Right - rc.Left == 0 || rc.Bottom - rc.Top == 0 || rect.Right == 0 || rect.Bottom == 0)
                    return null;
                rect.Left = targetApp.ClientOffset().X;
                rect.Top = targetApp.ClientOffset().Y;
                rect.Right = targetApp.Width;
                rect.Bottom = targetApp.Height;

                if (captureBmp == null || captureBmp.Width != rect.Right || captureBmp.Height != rect.Bottom) {
                    Misc.Dispose(captureBmpGraphics);
                    Misc.Dispose(captureBmp);
                    captureBmp = new Bitmap(rect.Right, rect.Bottom, PixelFormat.Format32bppArgb);
                }
                captureBmpGraphics = Graphics.FromImage(captureBmp);

                Win32API.user32.POINT p;
                p = new Win32API.user32.POINT();
                // クライアント領域の位置を取得
                p.X = rect.Left;
                p.Y = rect.Top;
                Win32API.user32.ClientToScreen(hWnd, ref p);
                captureBmpGraphics.CopyFromScreen(new Point(p.X, p.Y), new Point(0, 0), captureBmp.Size, CopyPixelOperation.SourceCopy);
                captureBmpGraphics.Dispose();
                captureBmpGraphics = null;
            } catch (Exception e) {
                Console.WriteLine("Exception = {0}\r\n{1}", e.Message, e.StackTrace);
                return null;
            }
            return captureBmp;
        }

        /// <summary>
        /// Copies from the window's own DC rather than from the screen. Minimised windows, a failed
        /// DC and a failed copy return null.
        /// </summary>
        private Bitmap CaptureWindow(IntPtr hWnd) {
            try {
                if (Win32API.user32.IsIconic(hWnd)) {
                    return null;
                }

                Win32API.user32.RECT rc;
                rc = new Win32API.user32.RECT();
                Win32API.user32.GetWindowRect(hWnd, ref rc);
                Win32API.user32.RECT rect;
                rect = new Win32API.user32.RECT();
                Win32API.user32.GetClientRect(hWnd, ref rect);

                // 検出漏れがあるとRect[0]で帰ってきて検出できないので、ウィンドウではありえないサイズで除外。
                if (rc.Right - rc.Left == 0 || rc.Bottom - rc.Top == 0 || rect.Right == 0 || rect.Bottom == 0) {
                    return null;
                }
                // GetWindowDC covers the whole window, frame included, so the source point below
                // has to add the frame offset.
                IntPtr dc = Win32API.user32.GetWindowDC(hWnd);
                if (dc == IntPtr.Zero) {
                    return null;
                }

                rect.Left = targetApp.ClientOffset().X;
                rect.Top = targetApp.ClientOffset().Y;
                rect.Right = targetApp.Width;
                rect.Bottom = targetApp.Height;

                if (captureBmp == null || captureBmp.Width != rect.Right || captureBmp.Height != rect.Bottom) {
                    if (captureBmp != null) {
                        captureBmp.Dispose();
                    }
                    // Bitmap's default format is 32bpp ARGB, so the Mat converted from it has four
                    // channels.
                    captureBmp = new Bitmap(rect.Right, rect.Bottom);
                }
                captureBmpGraphics = Graphics.FromImage(captureBmp);
                // The bitmap's HDC is held only for the BitBlt and released before the Graphics is
                // disposed.
                IntPtr memoryHdc = captureBmpGraphics.GetHdc();

                Win32API.user32.POINT p;
                p = new Win32API.user32.POINT();
                p.X = 0;
                p.Y = 0;
                Win32API.user32.ClientToScreen(hWnd, ref p);

                // The source offset is the client origin inside the window DC plus the target's
                // client offset: with the window at screen 100,50, the client origin at 108,81 and
                // a zero client offset, copying starts at 8,31.
                Win32API.gdi32.BitBlt(memoryHdc, 0, 0, rect.Right, rect.Bottom, dc, p.X - rc.Left + rect.Left, p.Y - rc.Top + rect.Top, (uint)CopyPixelOperation.SourceCopy);

                captureBmpGraphics.ReleaseHdc(memoryHdc);
                captureBmpGraphics.Dispose();
                captureBmpGraphics = null;
                Win32API.user32.ReleaseDC(hWnd, dc);
            } catch (Exception e) {
                Console.WriteLine("Exception = {0}\r\n{1}", e.Message, e.StackTrace);
                return null;
            }

            return captureBmp;
        }

        /// <summary>
        /// Finds a corner by colour change from the pixel at searchStartX, searchStartY. It walks
        /// that row right to the first differing pixel, which gives Left. It then walks that column
        /// up, or down when isTop is false, to the first pixel matching the start colour. That row
        /// counts only if the next nine pixels to its right match too.
        /// </summary>
        private bool SearchBasePosLeft(Mat source, ref Rect rect, bool isTop = true) {
            bool result = false;

            if (captureConfig.searchStartX >= source.Width || captureConfig.searchStartY >= source.Height)
                return false;

            // The binary copy has one channel, so it is read as three equal channels.
            Mat<Vec3b> rgb = new Mat<Vec3b>(source.Channels() == 1 ? source.CvtColor(ColorConversionCodes.GRAY2BGR) : source);
            MatIndexer<Vec3b> indexer = rgb.GetIndexer();

            // The indexer takes row first, then column; source must be 8-bit.
            Vec3b baseColor = indexer[captureConfig.searchStartY, captureConfig.searchStartX];
            // 左上とは違う場所を検索
            int left = -1, top = -1;
            for (int j = captureConfig.searchStartX; j < source.Width; j++) {
                Vec3b aim = indexer[captureConfig.searchStartY, j];
                if (!baseColor.Equals(aim)) {
                    left = j;
                    break;
                }
            }
            // No colour change along the start row means no corner.
            if (left == -1) {
                rgb.Dispose();
                return false;
            }

            if (isTop) {
                // 左右不一致点を上方向に走査
                for (int i = captureConfig.searchStartY; i >= 0; i--) {
                    Vec3b aim = indexer[i, left];
                    if (baseColor.Equals(aim)) {
                        bool isFind = true;
                        for (int j = 1; j < 10; j++) {
                            Vec3b aim2 = indexer[i, left + j];
                            if (!baseColor.Equals(aim2)) {
                                isFind = false;
                                break;
                            }
                        }
                        // A failed run still breaks out, so only the first row matching at Left is
                        // ever tested.
                        if (isFind)
                            top = i;
                        break;
                    }
                }
            } else {
                // 左下を起点に左右不一致点を下方向に走査
                for (int i = captureConfig.searchStartY; i < source.Height; i++) {
                    Vec3b aim = indexer[i, left];
                    if (baseColor.Equals(aim)) {
                        bool isFind = true;
                        for (int j = 1; j < 10; j++) {
                            Vec3b aim2 = indexer[i, left + j];
                            if (!baseColor.Equals(aim2)) {
                                isFind = false;
                                break;
                            }
                        }
                        if (isFind)
                            top = i - 1;
                        break;
                    }
                }
            }

            rgb.Dispose();

            if (top == -1)
                return false;
            else {
                rect.Left = left;
                // Top is the row just below the background row found above: with start 5,100, row
                // 100 changing at column 200 and the upward walk matching at row 40, the corner is
                // 200,41; the downward walk stored i - 1, so Top is the matching row itself.
                rect.Top = top + 1;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Stores config, resets the corner to 0,0, takes the crop size from it and requests a
        /// corner search; init at the end needs SetWnd to have run. When the top window's class is
        /// one of the three listed names, the passed object itself is switched to ClientFixed with
        /// the search start at 0,0.
        /// </summary>
        public void SetCaptureConfig(CaptureConfig config) {
            bool isWeb = false;
            IntPtr hTopWnd = GetWnd();
            StringBuilder sb = new StringBuilder(261);
            Win32API.user32.GetClassName(hTopWnd, sb, sb.Capacity);
            if ("MacromediaFlashPlayerActiveX".Equals(sb.ToString()) || "GeckoFPSandboxChildWindow".Equals(sb.ToString()) || "Unity.WebPlayer".Equals(sb.ToString())) {
                isWeb = true;
            }
            // Webが含まれるなら補正する
            if (isWeb) {
                config.baseType = BaseType.ClientFixed;
                config.searchStartX = 0;
                config.searchStartY = 0;
            }

            captureConfig = config;
            captureRect.Left = 0;
            captureRect.Top = 0;
            captureRect.Width = captureConfig.Width;
            captureRect.Height = captureConfig.Height;
            doScan = true;
            
            switch (captureConfig.baseType) {
            case BaseType.ClientFixed:
                break;
            case BaseType.WebGameStanderd:
                break;
            case BaseType.WebGameStanderdBin:
                break;
            case BaseType.UnityWindow:
                // SetWnd resolves the child under the new search start and already calls init
                // once.
                doScan = true;
                SetWnd(hFirstWnd);
                break;
            case BaseType.WebBottomLeft:
                break;
            case BaseType.NoxWindow:
                break;
            case BaseType.BlueStacks:
                // BlueStacks場合は親ウィンドウを使用する
                IntPtr hGLWnd = Win32API.user32helper.EnumWindow(hTopWnd, "BlueStacksApp", null);
                // The parent of the BlueStacksApp child becomes both the watched and the captured
                // window; targetApp must already exist from SetWnd.
                IntPtr parent = Win32API.user32.GetParent(hGLWnd);
                hFirstWnd = parent;
                hWnd = parent;
                targetApp.hWnd = hWnd;
                break;
            }

            init();
        }

        public CaptureConfig GetCaptureConfig() {
            return captureConfig;
        }

        /// <summary>
        /// Releases the cached capture bitmap and its graphics object.
        /// </summary>
        public void Dispose() {
            Misc.Dispose(captureBmpGraphics);
            Misc.Dispose(captureBmp);
        }
    }
}
