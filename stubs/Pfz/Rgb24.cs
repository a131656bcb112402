// Stand-in for the Pfz library's Rgb24: a 24-bit colour; the default value is black.
namespace Pfz.Drawing
{
	public struct Rgb24
	{
		public Rgb24(byte red, byte green, byte blue)
		{
			Red = red;
			Green = green;
			Blue = blue;
		}

		public byte Red { get; }
		public byte Green { get; }
		public byte Blue { get; }
	}
}
