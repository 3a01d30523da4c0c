using System.Drawing;
using Tiletastic;

namespace Tiletastic.Tests
{
	static class Sheets
	{
		// A sheet of gridx x gridy tiles whose first count tiles are numbered (red = 10 * number + 5)
		public static EditBitmap Numbered(int gridx, int gridy, int count, int tilesize = 16)
		{
			using (Bitmap src = new Bitmap(gridx * tilesize, gridy * tilesize))
			using (Graphics g = Graphics.FromImage(src))
			{
				for (int id = 0; id < count; id++)
				{
					using (Brush brush = new SolidBrush(Color.FromArgb(255, 10 * id + 5, 0, 0)))
					{
						g.FillRectangle(brush, id % gridx * tilesize, id / gridx * tilesize, tilesize, tilesize);
					}
				}
				return new EditBitmap(src, tilesize, tilesize);
			}
		}

		// The number of each tile on the page, as drawn, or -1 where it is blank
		public static int[] Order(EditBitmap img)
		{
			int[] order = new int[img.GridX * img.GridY];
			using (Bitmap page = new Bitmap(img.Width, img.Height))
			using (Graphics g = Graphics.FromImage(page))
			{
				for (int id = 0; id < order.Length; id++)
				{
					Point pt = img.IdToPoint(id);
					Rectangle dest = new Rectangle(pt.X * img.TileWidth, pt.Y * img.TileHeight, img.TileWidth, img.TileHeight);
					img.Draw(g, pt, dest);
					Color c = page.GetPixel(dest.X + dest.Width / 2, dest.Y + dest.Height / 2);
					order[id] = c.A == 0 ? -1 : c.R / 10;
				}
			}
			return order;
		}
	}
}
