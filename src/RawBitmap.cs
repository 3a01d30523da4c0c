using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Tiletastic
{
	// One tile's pixels, 32bpp ARGB row by row; what a drag carries between sheets
	public class RawBitmap
	{
		#region variables
		private int width;
		private int height;
		private int[] pixels;
		// Made on first Draw; the pixels never change after construction
		private Bitmap image;

		public int Width
		{
			get
			{
				return width;
			}
		}

		public int Height
		{
			get
			{
				return height;
			}
		}
		#endregion

		#region public
		// A blank (transparent) tile
		public RawBitmap(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new int[width * height];
		}

		// Copy of the area rect of src, locked whole as 32bpp ARGB
		public RawBitmap(BitmapData src, Rectangle rect) : this(rect.Width, rect.Height)
		{
			for (int y = 0; y < height; y++)
			{
				Marshal.Copy(src.Scan0 + (rect.Y + y) * src.Stride + rect.X * 4, pixels, y * width, width);
			}
		}

		// Writes the pixels into dst, locked whole as 32bpp ARGB, with the top left corner at (x, y)
		public void CopyTo(BitmapData dst, int x, int y)
		{
			for (int row = 0; row < height; row++)
			{
				Marshal.Copy(pixels, row * width, dst.Scan0 + (y + row) * dst.Stride + x * 4, width);
			}
		}

		public void Draw(Graphics g, Rectangle dest)
		{
			if (image == null)
			{
				image = new Bitmap(width, height, PixelFormat.Format32bppArgb);
				BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly,
					PixelFormat.Format32bppArgb);
				CopyTo(data, 0, 0);
				image.UnlockBits(data);
			}
			// Keep the pixels sharp when scaled up
			g.InterpolationMode = InterpolationMode.NearestNeighbor;
			g.PixelOffsetMode = PixelOffsetMode.Half;
			g.DrawImage(image, dest);
		}
		#endregion
	}
}
