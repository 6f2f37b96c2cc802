/*
 * Produces themed IntelliSense icon bitmaps for the editor. The constructor gets the shell's
 * IVsUIShell5 service through the DTE object and splits an embedded bitmap strip into an image
 * list. GetBitmap copies one image by index, reads the theme's tool window background color from
 * the shell, and passes both to GetInvertedBitmap. GetInvertedBitmap lets the shell recolor the
 * raw pixel bytes in place. A failure in the themed path gives null instead of an exception, but
 * an index outside the list throws from GetBitmap.
 */
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace calleFen.NsisProject.Extensions
{
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell;
    using System.Drawing.Imaging;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using veldaTra.NSISLanguage;
    using Color = System.Drawing.Color;

    internal class DrawingUtils
    {
        /// <summary>
        /// Shell service used for both the theme color lookup and the pixel recoloring; it stays
        /// null if the query returns a zero pointer.
        /// </summary>
        private IVsUIShell5 _Shell5;
        private SVsServiceProvider _ServiceProvider;
        private System.Windows.Forms.ImageList _ImageList;

        public DrawingUtils(SVsServiceProvider serviceProvider)
        {
            _ServiceProvider = serviceProvider;
            // This must follow the assignment above, because GetIVsUIShell5 reads
            // _ServiceProvider.
            _Shell5 = GetIVsUIShell5();

            _ImageList = new System.Windows.Forms.ImageList();
            var assembly = typeof(NSISLanguageService).Assembly;

            var stream = assembly.GetManifestResourceStream("veldaTra.NSISProject.Resources.IntelliSenseIcons.bmp");
            // AddStrip cuts the strip into images as wide as the list's ImageSize, which is 16x16
            // by default, so a 160-pixel-wide strip gives ten entries numbered 0 to 9 for
            // GetBitmap to index.
            _ImageList.Images.AddStrip(new Bitmap(stream));
        }

        private IVsUIShell5 GetIVsUIShell5()
        {
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = null;
            Type interfaceType = null;
            System.Guid interfaceGUID;
            System.Guid typeGUID;
            int retVal = 0;
            IntPtr pUnknown;
            IVsUIShell5 shell5 = null;
            object unknownObject = null;

            EnvDTE.DTE dte = (EnvDTE.DTE)_ServiceProvider.GetService(typeof(EnvDTE.DTE));
            // The DTE object is cast to the OLE service provider so the service can be queried by
            // GUID as a raw COM pointer.
            serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)dte;
            interfaceType = typeof(SVsUIShell);

            interfaceGUID = interfaceType.GUID;
            typeGUID = interfaceType.GUID;

            // The same GUID serves as both the service id and the interface id.
            retVal = serviceProvider.QueryService(ref interfaceGUID, ref typeGUID, out pUnknown);
            if (retVal != VSConstants.S_OK)
            {
                // A failing HRESULT becomes a managed exception, which propagates out of the
                // constructor.
                Marshal.ThrowExceptionForHR(retVal);
            }
            else if (!pUnknown.Equals(IntPtr.Zero))
            {
                unknownObject = Marshal.GetObjectForIUnknown(pUnknown);
                shell5 = (IVsUIShell5)unknownObject;
                // The runtime wrapper holds its own reference, so the raw reference returned by
                // QueryService is released here.
                Marshal.Release(pUnknown);
            }
            return shell5;
        }

        private Bitmap GetInvertedBitmap(Bitmap inputBitmap, Color transparentColor, uint backgroundColor)
        {
            Bitmap invertedBitmap = null;
            byte[] data = null;
            Rectangle rect;
            BitmapData bitmapData = null;
            IntPtr ptr;
            int bytes = 0;

            try
            {
                // Working on a copy leaves the image list's own image untouched.
                invertedBitmap = new Bitmap(inputBitmap);
                invertedBitmap.MakeTransparent(transparentColor);

                //Lock it down (in read-write mode)
                rect = new Rectangle(0, 0, invertedBitmap.Width, invertedBitmap.Height);
                bitmapData = invertedBitmap.LockBits(rect, ImageLockMode.ReadWrite, invertedBitmap.PixelFormat);

                //Get the pixels
                ptr = bitmapData.Scan0;
                // Stride can be negative for bottom-up layouts, hence Abs; for example, 16 rows
                // with a 64-byte stride give 1024 bytes.
                bytes = Math.Abs(bitmapData.Stride) * invertedBitmap.Height;
                data = new byte[bytes];
                Marshal.Copy(ptr, data, 0, bytes);

                //Tell the system to do the invert
                _Shell5.ThemeDIBits((uint)data.Length, data, (uint)invertedBitmap.Width, (uint)invertedBitmap.Height, true, backgroundColor);
                // The recolored bytes must be written back before unlocking, or the bitmap keeps
                // its original pixels.
                System.Runtime.InteropServices.Marshal.Copy(data, 0, ptr, bytes);
                invertedBitmap.UnlockBits(bitmapData);
            }
            catch (Exception)
            {
                // not themed (and perhaps still locked): no bitmap is returned
                if (invertedBitmap != null)
                    invertedBitmap.Dispose();
                invertedBitmap = null;
            }

            return invertedBitmap;
        }

        public Bitmap GetBitmap(int pictureIndex)
        {
            Bitmap drawingImage = new Bitmap(_ImageList.Images[pictureIndex]);
            Bitmap bitmap = null;

            try
            {
                Guid colorCategory = new Guid("624ed9c3-bdfd-41fa-96c3-7c824ea32e3d");
                // The color category GUID and the color name select which theme color the shell
                // returns as the background for recoloring.
                uint color = _Shell5.GetThemedColor(ref colorCategory, "ToolWindowBackground", 0);
                Color transparencyMask = Color.FromArgb(255, 0, 255);
                // Pixels matching the mask become transparent first; GetInvertedBitmap returns
                // null rather than throwing when theming fails, so this path can also yield null.
                bitmap = GetInvertedBitmap(drawingImage, transparencyMask, color);

                drawingImage.Dispose();

                return bitmap;
            }
            catch (Exception)
            {
                // The intermediate copy is disposed on both paths; only the returned bitmap
                // outlives the call.
                drawingImage.Dispose();
                return null;
            }
        }        
    }
}
