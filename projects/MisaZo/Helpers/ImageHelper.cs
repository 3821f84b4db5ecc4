/*
 * Loads images from a stream through GDI+ and wraps the native handle in a Bitmap by reaching
 * private System.Drawing members with reflection; it also resizes images. FromStreamAsync passes
 * the stream to GDI+, optionally forces validation, turns the handle into an Image via
 * CreateImageObject and FromGDIplus, then calls EnsureSave. For animated GIFs, EnsureSave copies
 * the whole stream into the image's private rawData field, so the stream must still be readable
 * and seekable at that point. The compiled delegate and field accessors are built once, on first
 * use of the class; if System.Drawing lacks the named members, that first use throws a
 * TypeInitializationException.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using MethodInfo = System.Reflection.MethodInfo;
using MisaZo.Helpers.Internal;

namespace MisaZo.Helpers
{
    public static class ImageHelper
    {
        /// <summary>
        /// Defaults to no embedded colour management; the next overload then turns validation on.
        /// </summary>
        public static async Task<Image> FromStreamAsync(System.IO.Stream stream) => await FromStreamAsync(stream, false);

        public static async Task<Image> FromStreamAsync(System.IO.Stream stream, bool useEmbeddedColorManagement) => await FromStreamAsync(stream, useEmbeddedColorManagement, true);

        public static async Task<Image> FromStreamAsync(System.IO.Stream stream, bool useEmbeddedColorManagement, bool validateImageData)
        {
            // Skipping validation demands the unmanaged-code permission through IntSecurity before
            // any native work.
            if (!validateImageData)
            {
                IntSecurity.UnmanagedCode.Demand();
            }

            if (stream == null)
            {
                throw new ArgumentException("InvalidArgument");
            }

            IntPtr zero = IntPtr.Zero;
            // GPStream wraps the managed stream so GDI+ can read it; zero receives the native
            // image handle.
            var gpStream = new GPStream(stream);
            // The ICM loader applies the image's embedded colour profile; a nonzero GDI+ status
            // becomes an exception.
            int num = !useEmbeddedColorManagement ? SafeNativeMethods.Gdip.GdipLoadImageFromStream(gpStream, out zero) : SafeNativeMethods.Gdip.GdipLoadImageFromStreamICM(gpStream, out zero);
            if (num != 0) throw SafeNativeMethods.Gdip.StatusException(num);
            if (validateImageData)
            {
                // Forcing validation makes GDI+ decode the data now; on failure the handle is
                // freed before throwing, because no managed object owns it yet.
                num = SafeNativeMethods.Gdip.GdipImageForceValidation(new HandleRef(null, zero));
                if (num != 0)
                {
                    SafeNativeMethods.Gdip.GdipDisposeImage(new HandleRef(null, zero));
                    throw SafeNativeMethods.Gdip.StatusException(num);
                }
            }
            Image image = CreateImageObject(zero);
            // The same stream is passed on so multi-frame GIF data can be copied from it.
            await EnsureSave(image, null, stream);
            return image;
        }

        private static readonly ParameterExpression _Bitmap_SetNativeImage_Arg0 = Expression.Parameter(typeof(Bitmap));
        private static readonly ParameterExpression _Bitmap_SetNativeImage_Arg1 = Expression.Parameter(typeof(IntPtr));
        /// <summary>
        /// Compiled once into a direct call to Bitmap's first non-public instance method named
        /// SetNativeImage, which attaches a GDI+ handle to an existing Bitmap.
        /// </summary>
        private static readonly Action<Bitmap, IntPtr> _Bitmap_SetNativeImage = Expression.Lambda<Action<Bitmap, IntPtr>>(
          Expression.Call(
            _Bitmap_SetNativeImage_Arg0,
            typeof(Bitmap).GetMethodsCached(BindingFlags.Instance | BindingFlags.NonPublic).First(m => m.Name == "SetNativeImage"),
            _Bitmap_SetNativeImage_Arg1
            ),
          _Bitmap_SetNativeImage_Arg0, _Bitmap_SetNativeImage_Arg1
          ).Compile();

        /// <summary>
        /// Asks GDI+ for the handle's image type: 1 (Bitmap) and 2 (Metafile) are both wrapped as a
        /// Bitmap, and any other value throws. For example, a handle reporting 2 still comes back
        /// as a Bitmap instance.
        /// </summary>
        private static Image CreateImageObject(IntPtr nativeImage)
        {
            Image image;
            int num = -1;
            int type = SafeNativeMethods.Gdip.GdipGetImageType(new HandleRef(null, nativeImage), out num);
            if (type != 0)
                throw SafeNativeMethods.Gdip.StatusException(type);
            ImageTypeEnum rep = (ImageTypeEnum)num;

            if (rep == ImageTypeEnum.Bitmap)
            {
                image = FromGDIplus(nativeImage);
            }
            else if (rep != ImageTypeEnum.Metafile)
            {
                throw new ArgumentException(SR.GetString("InvalidImage"));
            }
            else
            {
                image = FromGDIplus(nativeImage);
            }
            return image;
        }

        private static Bitmap FromGDIplus(IntPtr handle)
        {
            // NewObjectHelper supplies a Bitmap instance, and the compiled delegate then gives it
            // the handle.
            Bitmap bitmap = NewObjectHelper<Bitmap>.Create();
            _Bitmap_SetNativeImage(bitmap, handle);
            return bitmap;
        }

        /// <summary>
        /// Reflection access to Image's private rawData field, held as delegates built once, so
        /// EnsureSave can store the file bytes on the image.
        /// </summary>
        internal static readonly FieldInfo _Image_RawData_Field = typeof(Image).GetFieldsCached(BindingFlags.Instance | BindingFlags.NonPublic).First(f => f.Name == "rawData");
        internal static readonly Func<Image, byte[]> _Image_RawData_Get = _Image_RawData_Field.CreateGetterDelegate<Image, byte[]>();
        internal static readonly Action<Image, byte[]> _Image_RawData_Set = _Image_RawData_Field.CreateSetterDelegate<Image, byte[]>();

        /// <summary>
        /// Acts only on GIFs whose time dimension holds more than one frame; other images are left
        /// untouched. The bytes come from dataStream when given, otherwise from the file at
        /// filename.
        /// </summary>
        internal static async Task EnsureSave(Image image, string? filename, Stream? dataStream)
        {
            if (image.RawFormat.Equals(ImageFormat.Gif))
            {
                bool frameCount = false;
                Guid[] frameDimensionsList = image.FrameDimensionsList;
                for (int i = 0; i < frameDimensionsList.Length; i++)
                {
                    if (new FrameDimension(frameDimensionsList[i]).Equals(FrameDimension.Time))
                    {
                        frameCount = image.GetFrameCount(FrameDimension.Time) > 1;
                        break;
                    }
                }
                if (frameCount)
                {
                    // File, I/O, disposal and argument errors raised while copying are swallowed,
                    // so loading still returns the image.
                    try
                    {
                        Stream? stream = null;
                        long position = 0L;
                        if (dataStream != null)
                        {
                            // The caller's position is saved and rewound to 0 so the whole stream
                            // is copied, then restored in finally.
                            position = dataStream.Position;
                            dataStream.Position = 0L;
                        }
                        try
                        {
                            if (dataStream == null)
                            {
                                Stream stream3 = dataStream = new FileInfo(filename!).OpenStream(FileMode.Open, FileAccess.Read, FileShare.Read);
                                stream = stream3;
                            }
                            // Sizing from Length needs a seekable stream and limits the data to
                            // int range. The array is set on the image before ReadAsync fills it
                            // in place.
                            byte[] rawData = new byte[(int)dataStream.Length];
                            _Image_RawData_Set(image, rawData);
                            await dataStream.ReadAsync(rawData, 0, (int) dataStream.Length);
                        }
                        finally
                        {
                            // A stream opened here from filename is closed; a caller's stream is
                            // only repositioned, never closed.
                            if (stream == null)
                            {
                                dataStream!.Position = position;
                            }
                            else
                            {
                                stream.Close();
                            }
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                    catch (System.IO.DirectoryNotFoundException)
                    {
                    }
                    catch (System.IO.IOException)
                    {
                    }
                    catch (NotSupportedException)
                    {
                    }
                    catch (System.ObjectDisposedException)
                    {
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Values compared against the type code GDI+ reports in CreateImageObject.
        /// </summary>
        private enum ImageTypeEnum
        {
            Bitmap = 1,
            Metafile = 2
        }

        /// <summary>
        /// Stretches the whole source onto a new bitmap of exactly size, so the aspect ratio is not
        /// kept: a 200x100 image resized to 50x50 has its width scaled by 0.25 and its height by
        /// 0.5. Source DPI is copied. The caller owns the returned bitmap, and the source is not
        /// disposed.
        /// </summary>
        public static Bitmap ResizeImage(Image image, Size size)
        {
            var rectangle = new Rectangle(Point.Empty, size);
            var destinationImage = new Bitmap(size.Width, size.Height);
            destinationImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphics = Graphics.FromImage(destinationImage))
            {
                // SourceCopy overwrites destination pixels, including alpha, instead of blending
                // with the empty bitmap.
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes())
                {
                    // TileFlipXY mirrors the source at its edges, so bicubic sampling past the
                    // border reads real pixels rather than transparent ones, avoiding a faint halo
                    // along the edges.
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    graphics.DrawImage(image, rectangle, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destinationImage;
        }
    }
}
