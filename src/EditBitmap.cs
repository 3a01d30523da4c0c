using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace Tiletastic
{
	// An image cut into a grid of equal tiles, which can be deleted and inserted in runs
	public class EditBitmap
	{
		#region variables
		private int tilewidth;
		private int tileheight;
		private int gridx;
		private int gridy;
		// Tile ids run row by row; tiles past gridx * gridy are off the page (unseen, unsaved)
		private List<RawBitmap> tiles = new List<RawBitmap>();
		private bool changed = false;

		public int TileWidth
		{
			get
			{
				return tilewidth;
			}
		}

		public int TileHeight
		{
			get
			{
				return tileheight;
			}
		}

		public int GridX
		{
			get
			{
				return gridx;
			}
		}

		public int GridY
		{
			get
			{
				return gridy;
			}
		}

		public int Width
		{
			get
			{
				return gridx * tilewidth;
			}
		}

		public int Height
		{
			get
			{
				return gridy * tileheight;
			}
		}

		public bool Changed
		{
			get
			{
				return changed;
			}
		}
		#endregion

		#region public
		// Reads img into tiles; img is not kept, so the caller may dispose it
		public EditBitmap(Bitmap img, int tilewidth, int tileheight)
		{
			this.tilewidth = tilewidth;
			this.tileheight = tileheight;
			gridx = img.Width / tilewidth;
			gridy = img.Height / tileheight;
			BitmapData data = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadOnly,
				PixelFormat.Format32bppArgb);
			for (int id = 0; id < gridx * gridy; id++)
			{
				Point pt = IdToPoint(id);
				tiles.Add(new RawBitmap(data, new Rectangle(pt.X * tilewidth, pt.Y * tileheight, tilewidth, tileheight)));
			}
			img.UnlockBits(data);
		}

		public int PointToId(Point pt)
		{
			return pt.Y * gridx + pt.X;
		}

		public Point IdToPoint(int id)
		{
			return new Point(id % gridx, id / gridx);
		}

		// The tiles min..max inclusive
		public List<RawBitmap> GetList(int min, int max)
		{
			return tiles.GetRange(min, max - min + 1);
		}

		// Later tiles close up; places left empty at the end of the page are blank
		public void DeleteRange(int min, int max)
		{
			tiles.RemoveRange(min, max - min + 1);
			while (tiles.Count < gridx * gridy)
			{
				tiles.Add(new RawBitmap(tilewidth, tileheight));
			}
			changed = true;
		}

		// Later tiles move on, past the end of the page if need be
		public void InsertRange(int id, List<RawBitmap> list)
		{
			tiles.InsertRange(id, list);
			changed = true;
		}

		public void Draw(Graphics g, Point tile, Rectangle dest)
		{
			tiles[PointToId(tile)].Draw(g, dest);
		}

		// Writes the page as a PNG; false when it can't be written
		public bool Save(string filename)
		{
			try
			{
				using (Bitmap page = new Bitmap(Width, Height, PixelFormat.Format32bppArgb))
				{
					BitmapData data = page.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly,
						PixelFormat.Format32bppArgb);
					for (int id = 0; id < gridx * gridy; id++)
					{
						Point pt = IdToPoint(id);
						tiles[id].CopyTo(data, pt.X * tilewidth, pt.Y * tileheight);
					}
					page.UnlockBits(data);
					page.Save(filename, ImageFormat.Png);
				}
			}
			catch (Exception)
			{
				return false;
			}
			changed = false;
			return true;
		}
		#endregion
	}
}
