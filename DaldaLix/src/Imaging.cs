using System;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DaldaLix
{
    #region Interfaces
    /// <summary>
    /// unmanaged: IImage
    /// </summary>
    public class Imaging
    {
        // ImagingFactory
        public static IImagingFactory CreateFactory()
        {
            // Creates the imaging factory COM object from its class id. The cast only succeeds
            // when that class exposes the IImagingFactory interface declared below.
            Type imgFactType = Type.GetTypeFromCLSID(new Guid("327ABDA8-072B-11D3-9D7B-0000F81EF32E"));
            return (IImagingFactory)Activator.CreateInstance(imgFactType);
        }

        public static IImage LoadImageFromStream(MemoryStream strm, IImagingFactory factory)
        {
            IImage img;

            // GetBuffer returns the whole underlying array, which can be longer than the data, so
            // the size passed next comes from Length and not from buffer.Length.
            byte[] buffer = strm.GetBuffer();
            uint size = (uint)strm.Length;

            // The None disposal flag leaves the buffer owned by managed code, so the factory does
            // not try to free it. The returned HRESULT is ignored, so a failed decode can leave
            // img null. DrawIImage accepts a null image and draws nothing.
            factory.CreateImageFromBuffer(buffer, size, BufferDisposalFlag.BufferDisposalFlagNone, out img);
            return img;
        }

        #region Interfaces

        /// <summary>
        /// The interface methods must stay in the same order as the native vtable. Slots that are
        /// never called are declared without parameters only to keep the later methods at the right
        /// positions, so they must not be removed or reordered.
        /// </summary>
        [ComImport]
        [ComVisible(true)]
        [Guid("327ABDA7-072B-11D3-9D7B-0000F81EF32E")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IImagingFactory
        {
            /// <summary>
            /// HRESULT CreateImageFromStream(IStream *stream, IImage **image);
            /// </summary>
            [PreserveSig]
            uint CreateImageFromStream();

            /// <summary>
            /// HRESULT CreateImageFromFile([in, string] const WCHAR *filename, [out, retval] IImage **image);
            /// </summary>
            [PreserveSig]
            uint CreateImageFromFile(string filename, out IImage image);

            /// <summary>
            /// HRESULT CreateImageFromBuffer([in,size_is(size)] const BYTE* buffer, UINT size, BufferDisposalFlag disposalFlag, [out] IImage** image);
            /// </summary>
            [PreserveSig]
            uint CreateImageFromBuffer([MarshalAs(UnmanagedType.LPArray)] byte[] buffer, uint size, BufferDisposalFlag disposalFlag, out IImage image);

            /// <summary>
            /// HRESULT CreateNewBitmap([in] UINT width, UINT height, PixelFormatID format, [out, retval] IBitmap **bitmap);
            /// </summary>
            [PreserveSig]
            uint CreateNewBitmap();

            /// <summary>
            /// HRESULT CreateBitmapFromImage([in] IImage *image, UINT width, UINT height, PixelFormatID format, InterpolationHint hint, [out, retval] IBitmap **bitmap);
            /// </summary>
            [PreserveSig]
            uint CreateBitmapFromImage();

            /// <summary>
            /// HRESULT CreateBitmapFromBuffer([in] BitmapData *bitmapData, [out, retval] IBitmap **bitmap);
            /// </summary>
            [PreserveSig]
            uint CreateBitmapFromBuffer();

            /// <summary>
            /// HRESULT CreateImageDecoder([in] ImageDecoder decoderType, [out, retval] IImageDecoder **imageDecoder);
            /// </summary>
            [PreserveSig]
            uint CreateImageDecoder();

            /// <summary>
            /// HRESULT CreateImageEncoderToStream([in] CLSID *clsidEncoder, [in] IStream *stream, [out, retval] IImageEncoder **imageEncoder);
            /// </summary>
            [PreserveSig]
            uint CreateImageEncoderToStream();

            /// <summary>
            /// HRESULT CreateImageEncoderToFile([in] CLSID *clsidEncoder, [in] const WCHAR *filename, [in] ImageCodecFlags extraFlags, [out, retval] IImageEncoder **imageEncoder);
            /// </summary>
            [PreserveSig]
            uint CreateImageEncoderToFile();

            /// <summary>
            /// HRESULT GetInstalledDecoders([out, retval] ImageCodecInfo** animageCodecInfo, [out] UINT* countout);
            /// </summary>
            [PreserveSig]
            uint GetInstalledDecoders();

            /// <summary>
            /// HRESULT GetInstalledEncoders([out, retval] ImageCodecInfo** imageCodecInfo, [out] UINT* countout);
            /// </summary>
            [PreserveSig]
            uint GetInstalledEncoders();

            /// <summary>
            /// HRESULT InstallImageCodec([in] const ImageCodecInfo *infoToInstall);
            /// </summary>
            [PreserveSig]
            uint InstallImageCodec();

            /// <summary>
            /// HRESULT UninstallImageCodec([in] const CLSID *clsidCodec);
            /// </summary>
            [PreserveSig]
            uint UninstallImageCodec();
        }

        /// <summary>
        /// Tells CreateImageFromBuffer how to release the buffer once the image is done with it.
        /// None means the caller keeps ownership.
        /// </summary>
        public enum BufferDisposalFlag
        {
            BufferDisposalFlagNone = 0,
            BufferDisposalFlagGlobalFree = 1,
            BufferDisposalFlagCoTaskMemFree = 2,
            BufferDisposalFlagUnmapView = 3,
        }

        public enum InterpolationHint
        {
            InterpolationHintDefault = 0,
            InterpolationHintNearestNeighbor = 1,
            InterpolationHintBilinear = 2,
            InterpolationHintAveraging = 3,
            InterpolationHintBicubic = 4,
        }

        public enum PixelFormatID
        {
            PixelFormatIndexed      = 0x00010000, // Indexes into a palette
            PixelFormatGDI          = 0x00020000, // Is a GDI-supported format
            PixelFormatAlpha        = 0x00040000, // Has an alpha component
            PixelFormatPAlpha       = 0x00080000, // Pre-multiplied alpha
            PixelFormatExtended     = 0x00100000, // Extended color 16 bits/channel
            PixelFormatCanonical    = 0x00200000,
            PixelFormatUndefined =  0,
            PixelFormatDontCare =  0,
            /// <summary>
            /// Each value packs an index into the low byte, the bits per pixel into the second
            /// byte, and the flags above into the high bits. For example, 32bppARGB is 10 | (32
            /// &lt;&lt; 8) | Alpha | GDI | Canonical = 0x0026200A.
            /// </summary>
            PixelFormat1bppIndexed      = (1  | ( 1 << 8) | PixelFormatIndexed | PixelFormatGDI),
            PixelFormat4bppIndexed      = (2  | ( 4 << 8) | PixelFormatIndexed | PixelFormatGDI),
            PixelFormat8bppIndexed      = (3  | ( 8 << 8) | PixelFormatIndexed | PixelFormatGDI),
            PixelFormat16bppRGB555      = (5  | (16 << 8) | PixelFormatGDI),
            PixelFormat16bppRGB565      = (6  | (16 << 8) | PixelFormatGDI),
            PixelFormat16bppARGB1555    = (7  | (16 << 8) | PixelFormatAlpha | PixelFormatGDI),
            PixelFormat24bppRGB         = (8  | (24 << 8) | PixelFormatGDI),
            PixelFormat32bppRGB         = (9  | (32 << 8) | PixelFormatGDI),
            PixelFormat32bppARGB        = (10 | (32 << 8) | PixelFormatAlpha | PixelFormatGDI | PixelFormatCanonical),
            PixelFormat32bppPARGB       = (11 | (32 << 8) | PixelFormatAlpha | PixelFormatPAlpha | PixelFormatGDI),
            PixelFormat48bppRGB         = (12 | (48 << 8) | PixelFormatExtended),
            PixelFormat64bppARGB        = (13 | (64 << 8) | PixelFormatAlpha  | PixelFormatCanonical | PixelFormatExtended),
            PixelFormat64bppPARGB       = (14 | (64 << 8) | PixelFormatAlpha  | PixelFormatPAlpha | PixelFormatExtended),
            PixelFormatMax              = 15
        };

        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/aa921415.aspx
        /// </summary>
        public struct ImageInfo
        {
            /// <summary>
            /// These four uints stand in for the raw format GUID. They are 16 bytes in total, which
            /// keeps the fields after them at the native offsets.
            /// </summary>
            public uint GuidPart1, GuidPart2, GuidPart3, GuidPart4;
            public PixelFormatID pixelFormat;
            public uint Width;
            public uint Height;
            public uint TileWidth; //!< Actually this is defined as UINT in GDI+.
            public uint TileHeight; //!< Actually this is defined as UINT in GDI+.
            public double Xdpi;
            public double Ydpi;
            public uint Flags;
        }

        [ComImport,
        ComVisible(true),
        Guid("327ABDA9-072B-11D3-9D7B-0000F81EF32E"),
        InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
        public interface IImage
        {
            /// <summary>
            /// Every method returns the raw HRESULT because of PreserveSig, so callers have to
            /// check the returned value themselves. No exception is thrown.
            /// </summary>
            [PreserveSig] uint GetPhysicalDimension([Out] out Size size);
            [PreserveSig] uint GetImageInfo([Out] out ImageInfo info);
            [PreserveSig] uint SetImageFlags(uint flags);
            /// <summary>
            /// The last argument is passed as a zero pointer by both callers here.
            /// </summary>
            [PreserveSig] uint Draw(IntPtr hdc, [In] ref Rectangle dstRect, [In] IntPtr NULL);
            [PreserveSig] uint PushIntoSink();
            [PreserveSig] uint GetThumbnail(uint thumbWidth, uint thumbHeight, out IImage thumbImage);
        }
        #endregion

        #region draw
        public static void DrawIImage(Graphics target, IImage source, int left, int top, int width, int height)
        {
            if(source == null)
                return;
            IntPtr hdcDest = target.GetHdc();
            // The third and fourth Rectangle arguments are filled with right and bottom
            // coordinates rather than width and height. The native Draw call reads the struct as a
            // left/top/right/bottom RECT, so left 10 with width 50 gives the edges 10 and 60.
            Rectangle rectDest = new Rectangle(left, top, left + width, top + height);
            source.Draw(hdcDest, ref rectDest, IntPtr.Zero);

            // The device context has to be released before the Graphics object is used again.
            target.ReleaseHdc(hdcDest);
        }

        /// <summary>
        /// The caller owns hdcDest. This overload neither acquires nor releases it.
        /// </summary>
        public static void DrawIImage(IntPtr hdcDest, IImage source, int left, int top, int width, int height)
        {
            if(source == null)
                return;
            Rectangle rectDest = new Rectangle(left, top, left + width, top + height);
            source.Draw(hdcDest, ref rectDest, IntPtr.Zero);
        }
        #endregion
    }
    #endregion
}
