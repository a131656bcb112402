// Stand-in for the Pfz library's CreateBitmapSource: a WPF BitmapSource of a ManagedBitmap<Rgb24>.
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Pfz.Drawing.Wpf.Extensions
{
	public static class Rgb24BitmapSourceExtensions
	{
		public static BitmapSource CreateBitmapSource(this ManagedBitmap<Rgb24> managedBitmap)
		{
			Rgb24[] pixels = managedBitmap.PixelArray;
			byte[] bytes = new byte[pixels.Length * 3];
			for (int i = 0; i < pixels.Length; i++)
			{
				bytes[i * 3] = pixels[i].Red;
				bytes[i * 3 + 1] = pixels[i].Green;
				bytes[i * 3 + 2] = pixels[i].Blue;
			}
			return BitmapSource.Create(managedBitmap.Width, managedBitmap.Height, 96, 96,
				PixelFormats.Rgb24, null, bytes, managedBitmap.Width * 3);
		}
	}
}
