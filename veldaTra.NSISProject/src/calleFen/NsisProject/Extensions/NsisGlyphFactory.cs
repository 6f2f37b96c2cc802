/*
 * Supplies editor margin glyphs for NSIS tags. MEF creates the provider, which imports the service
 * provider and builds a new NsisGlyphFactory for each view and margin, and each factory builds its
 * own DrawingUtils. GenerateGlyph takes the tag's image index, gets a themed bitmap from
 * DrawingUtils, and wraps it in a WPF Image through a GDI bitmap handle. Tags of other types, and
 * any failure along the way, produce no glyph.
 */
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.Utilities;
using System;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using veldaTra.NSISLanguage;

namespace calleFen.NsisProject.Extensions
{
    internal class NsisGlyphFactory : IGlyphFactory
    {
        private SVsServiceProvider _ServiceProvider;
        private DrawingUtils _DrawingUtils;

        /// <summary>
        /// Frees the GDI handle that GetHbitmap allocates; without this call, each glyph would
        /// leave one GDI object behind.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public NsisGlyphFactory(SVsServiceProvider serviceProvider)
        {
            _ServiceProvider = serviceProvider;
            _DrawingUtils = new DrawingUtils(_ServiceProvider);
        }

        public UIElement GenerateGlyph(IWpfTextViewLine line, IGlyphTag tag)
        {
            if (tag == null)
            {
                return null;
            }

            // Only NsisTag carries an image index, so other glyph tags get no glyph from this
            // factory.
            if (!(tag is NsisTag))
            {
                return null;
            }

            try
            {
                // If GetBitmap returns null, the next line throws, and the catch returns null, so
                // a missing bitmap shows as no glyph.
                Bitmap drawingBitmap = _DrawingUtils.GetBitmap((tag as NsisTag).ImageIndex);
                // The GDI bitmap is the caller's to delete once the source has copied it.
                IntPtr hBitmap = drawingBitmap.GetHbitmap();
                System.Windows.Controls.Image image = new System.Windows.Controls.Image()
                {
                    Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                                         hBitmap,
                                                         IntPtr.Zero,
                                                         Int32Rect.Empty,
                                                         System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions())
                };
                DeleteObject(hBitmap);

                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The provider is registered for the "code" content type and NsisTag, and is ordered after the
    /// standard text marker glyphs.
    /// </summary>
    [Export(typeof(IGlyphFactoryProvider))]
    [Name("NsisGlyph")]
    [Order(After = "VsTextMarker")]
    [ContentType("code")]
    [TagType(typeof(NsisTag))]
    internal class NsisGlyphFactoryProvider : IGlyphFactoryProvider
    {
        [Import]
        internal SVsServiceProvider ServiceProvider;

        #region IGlyphFactoryProvider Members

        /// <summary>
        /// Each call builds a fresh factory, so every view repeats the shell query and resource
        /// load done in DrawingUtils.
        /// </summary>
        public IGlyphFactory GetGlyphFactory(IWpfTextView view, IWpfTextViewMargin margin)
        {
            return new NsisGlyphFactory(this.ServiceProvider);
        }
        #endregion
    }
}
