namespace VallaTor
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// This is the common code used to copy a picture of the current page layout into memory
    /// </summary>
    public class CreateImage
    {
        /// <summary>
        /// Raster operation code passed to BitBlt to copy source pixels directly onto the
        /// destination.
        /// </summary>
        const UInt32 SRCCOPY = 0x00CC0020;

        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

        [DllImport("gdi32.dll", ExactSpelling = true)]
        public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

        [DllImport("gdi32.dll", ExactSpelling = true)]
        public static extern IntPtr DeleteObject(IntPtr hObject);

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest,
            int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);

        /// <summary>
        /// Creates a paint image of a control with a memory image created as a handle
        /// </summary>
        /// <param name="control">A control of any kind</param>
        /// <param name="memImage"></param>
        /// <returns></returns>
        public Bitmap CaptureControl(Control control, ref Bitmap memImage)
        {
            return CreateNewImage(control, ref memImage, false);
        }

        /// <summary>
        /// Creates a clipped image of a control with a memory image created as a handle
        /// </summary>
        /// <param name="control">A component to create an image for</param>
        /// <param name="memImage">The image image control</param>
        /// <param name="fit">Not used</param>
        /// <returns></returns>
        public Bitmap CaptureControl(Control control, ref Bitmap memImage, bool fit)
        {
            return CreateNewImage(control, ref memImage, fit);
        }

        /// <summary>
        /// Copies the visible content of a control into a new bitmap
        /// </summary>
        /// <param name="control">The control being painted</param>
        /// <param name="memImage">Receives the new image</param>
        /// <param name="fit">Not used</param>
        /// <returns></returns>
        private Bitmap CreateNewImage(Control control, ref Bitmap memImage, bool fit)
        {
            // get device context (DC) of the control
            Graphics controlGraphics = control.CreateGraphics();

            Size size = control.ClientSize;

            // The bitmap takes the client size, the rectangle the copy below uses, so a bordered
            // control leaves no blank edges at the right and bottom.
            memImage = new Bitmap(size.Width, size.Height, controlGraphics);

            // get DC for bitmap 
            Graphics bitmapGraphics = Graphics.FromImage(memImage);

            // GDI handles are taken from both Graphics objects so BitBlt can copy between them;
            // each must be released before its Graphics is disposed.
            IntPtr pSrcHdc = controlGraphics.GetHdc();
            IntPtr pDstHdc = bitmapGraphics.GetHdc();
            // Copies from the control's current on-screen pixels, so anything covering the control
            // at that moment ends up in the picture.
            BitBlt(pDstHdc, 0, 0, control.ClientRectangle.Width, control.ClientRectangle.Height, pSrcHdc, 0, 0, SRCCOPY);
            controlGraphics.ReleaseHdc(pSrcHdc);
            pSrcHdc = IntPtr.Zero;
            controlGraphics.Dispose();
            bitmapGraphics.ReleaseHdc(pDstHdc);
            pDstHdc = IntPtr.Zero;
            bitmapGraphics.Dispose();

            return memImage;
        }
    }
}
