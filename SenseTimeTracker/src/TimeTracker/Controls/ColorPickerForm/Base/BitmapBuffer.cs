/*
 * Keeps a 24-bit uncompressed BMP image in one byte array, header and pixels together, so pixels
 * can be set by coordinate and then turned into a Bitmap. Init sizes the array and writes the
 * header through a MemoryStream over that same array. The indexer reads and writes pixels at
 * computed offsets in the array, and CreateBitmap decodes whatever the array currently holds.
 */
using System.Drawing;
using System.IO;

namespace TimeTracker.Controls.ColorPickerForm.Base {
	public class BitmapBuffer {
		/// <summary>
		/// 54 is the 14-byte file header plus the 40-byte info header that Init writes.
		/// </summary>
		private const int Offset = 54;
		private byte[] buffer;
		private int width;
		private int height;
		private int byteWidth;
		private MemoryStream stream;
		private short bytes = 3;

		public BitmapBuffer() {
			Init(0, 0);
		}

		public BitmapBuffer(int width, int height) {
			Init(width, height);
		}

		public int Width {
			get { return width; }
		}

		public int Height {
			get { return height; }
		}

		/// <summary>
		/// Colors are 0xRRGGBB ints, and each pixel is stored in the order blue, green, red. For
		/// example, with height 2 and byteWidth 16, pixel (1, 0) lands at 54 + 1 * 16 + 3 = 73.
		/// </summary>
		public int this[int x, int y] {
			get {
				// Bitmaps are stored upside down
				int pos = Offset + (height - y - 1) * byteWidth + x * bytes;
				int b = buffer[pos++];
				int g = buffer[pos++];
				int r = buffer[pos];
				return r << 16 | g << 8 | b;
			}
			set {
				// Bitmaps are stored upside down
				int pos = Offset + (height - y - 1) * byteWidth + x * bytes;
				buffer[pos++] = (byte)(value & 0xFF);
				buffer[pos++] = (byte)((value >> 8) & 0xFF);
				buffer[pos] = (byte)((value >> 16) & 0xFF);
			}
		}

		/// <summary>
		/// Allocates a fresh zero-filled array, so all earlier pixels are lost.
		/// </summary>
		public void Resize(int width, int height) {
			Init(width, height);
		}

		public void Clear(int color) {
			// A zero width or height gives zero iterations, so no division by zero occurs.
			for(int i = 0; i < width * height; i++) {
				this[i % width, i / width] = color;
			}
		}

		public void Clear() {
			Clear(0);
		}

		public Bitmap CreateBitmap() {
			// The header was just written, so the file is read from its start.
			stream.Position = 0;
			return new Bitmap(stream);
		}

		private void Init(int width, int height) {
			this.width = width;
			this.height = height;

			uint biSize = 40;
			int biWidth = width;
			int biHeight = height;
			short biPlanes = 1;
			short biBitCount = (short)(bytes * 8);
			uint biCompression = 0;
			uint biSizeImage = 0;
			int biXPelsPerMeter = 0;
			int biYPelsPerMeter = 0;
			uint biClrUsed = 0;
			uint biClrImportant = 0;
			ushort dummy = 0;

			// Each row is padded to a multiple of 4 bytes: a width of 5 gives 15 bytes, which is
			// padded to 16.
			byteWidth = width * bytes;
			int rowBytes = byteWidth % 4;
			if(rowBytes != 0)
				byteWidth += 4 - rowBytes;

			uint filesize = (uint)(Offset + byteWidth * height);

			buffer = new byte[filesize];
			stream = new MemoryStream(buffer, true);
			BinaryWriter writer = new BinaryWriter(stream);

			writer.Write('B');
			writer.Write('M');
			writer.Write(filesize);
			writer.Write(dummy);
			writer.Write(dummy);
			writer.Write(Offset);
			writer.Write(biSize);
			writer.Write(biWidth);
			writer.Write(biHeight);
			writer.Write(biPlanes);
			writer.Write(biBitCount);
			writer.Write(biCompression);
			writer.Write(biSizeImage);
			writer.Write(biXPelsPerMeter);
			writer.Write(biYPelsPerMeter);
			writer.Write(biClrUsed);
			writer.Write(biClrImportant);
		}
	}
}
