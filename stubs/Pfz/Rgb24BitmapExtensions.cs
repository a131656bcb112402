// Stand-in for the Pfz library's CreateBitmapRgb24: a new 24-bit Bitmap of a ManagedBitmap<Rgb24>.
using System.Drawing;
using System.Drawing.Imaging;

namespace Pfz.Drawing.Extensions.ManagedBitmapRgb24Extensions
{
	public static class Rgb24BitmapExtensions
	{
		public static Bitmap CreateBitmapRgb24(this ManagedBitmap<Rgb24> managedBitmap)
		{
			var bitmap = new Bitmap(managedBitmap.Width, managedBitmap.Height, PixelFormat.Format24bppRgb);
			managedBitmap.CopyToRgb24(bitmap, rgb => rgb);
			return bitmap;
		}
	}
}
