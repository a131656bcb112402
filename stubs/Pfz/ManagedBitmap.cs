// Stand-in for the Pfz library's ManagedBitmap<T>: a width by height grid of T stored row after
// row, copied to and from 24-bit bitmaps through LockBits.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Pfz.Drawing
{
	public sealed class ManagedBitmap<T>
	{
		public ManagedBitmap(int width, int height)
		{
			Width = width;
			Height = height;
			PixelArray = new T[width * height];
		}

		public int Width { get; }
		public int Height { get; }
		public T[] PixelArray { get; }

		// The locked bytes of the last copy, kept so that a copy on every tick allocates nothing.
		private byte[] fBytes = new byte[0];

		public T this[int x, int y]
		{
			get { return PixelArray[y * Width + x]; }
			set { PixelArray[y * Width + x] = value; }
		}

		public void CopyToRgb24(Bitmap bitmap, Func<T, Rgb24> convert)
		{
			p_LockBits(bitmap, ImageLockMode.WriteOnly, (bytes, index, offset) =>
			{
				Rgb24 rgb = convert(PixelArray[index]);
				bytes[offset] = rgb.Blue;
				bytes[offset + 1] = rgb.Green;
				bytes[offset + 2] = rgb.Red;
			});
		}

		public void CopyFromRgb24(Bitmap bitmap, Func<Point, Rgb24, T> convert)
		{
			p_LockBits(bitmap, ImageLockMode.ReadOnly, (bytes, index, offset) =>
				PixelArray[index] = convert(new Point(index % Width, index / Width),
					new Rgb24(bytes[offset + 2], bytes[offset + 1], bytes[offset])));
		}

		/// <summary>
		/// Calls copyPixel with the locked bytes, the cell index and the cell's byte offset (blue,
		/// green, red) for every cell, reading the bytes before or writing them after, by mode.
		/// </summary>
		private void p_LockBits(Bitmap bitmap, ImageLockMode mode, Action<byte[], int, int> copyPixel)
		{
			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, Width, Height), mode, PixelFormat.Format24bppRgb);
			try
			{
				if (fBytes.Length != data.Stride * Height)
				{
					fBytes = new byte[data.Stride * Height];
				}
				byte[] bytes = fBytes;
				if (mode == ImageLockMode.ReadOnly)
				{
					Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
				}
				for (int y = 0; y < Height; y++)
				{
					for (int x = 0; x < Width; x++)
					{
						copyPixel(bytes, y * Width + x, y * data.Stride + x * 3);
					}
				}
				if (mode == ImageLockMode.WriteOnly)
				{
					Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
				}
			}
			finally
			{
				bitmap.UnlockBits(data);
			}
		}
	}
}
