using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

namespace Tiletastic
{
	public class ImageForm : Form
	{
		#region variables
		#region private
		enum EdgeType
		{
			None,
			Before,
			After,
		}

		// Has the data that the image will modify
		private EditBitmap bmp;
		private string filename;

		// stored values (recalculated in OnPaint)
		private float scale = 1.0f;
		private int tlx;
		private int tly;
		private Point? tilehover = null;
		private Point? inserttile = null;
		private EdgeType insertedge;

		// Selection (x,y) pairs
		Point[] selected;
		bool selecting = false;

		// Dragging
		bool dragging = false;

		private System.ComponentModel.IContainer components;


		#endregion
		#region public

		// Access to important variables
		public EditBitmap Image
		{
			get
			{
				return bmp;
			}
		}

		public string Filename
		{
			get
			{
				return filename;
			}
		}

		#endregion
		#endregion

		#region overrides
		#region public
		// Construct with image
		public ImageForm(EditBitmap img, string filename)
		{
			bmp = img;
			this.filename = filename;
			Init();
		}
		public bool Save()
		{
			if (filename == null)
			{
				return SaveAs();
			}
			else
			{
				return SaveAsName(filename);
			}
		}

		public bool SaveAs()
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = ".PNG files|*.png";
			sfd.ShowDialog();
			// An empty FileName means the dialog was cancelled.
			if (sfd.FileName == "")
			{
				return false;
			}
			// The stored filename only changes when the save succeeds
			bool ret = SaveAsName(sfd.FileName);
			if (ret)
			{
				filename = sfd.FileName;
			}
			SetTitle();
			return ret;
		}

		private bool SaveAsName(string filename)
		{
			// Save as PNG
			Cursor.Current = Cursors.WaitCursor;
			bool ret = bmp.Save(filename);
			Cursor.Current = Cursors.Default;
			SetTitle();
			return ret;
		}

		public void SetTitle()
		{
			Text = ShortName;
			if (bmp.Changed)
			{
				Text += "*";
			}
		}
		#endregion

		#region private
		private string ShortName
		{
			get
			{
				string shortname = filename;
				if (filename == null)
				{
					return "Untitled";
				}
				// Only backslash separators are stripped from the title.
				int slash = filename.LastIndexOf('\\');
				if (slash != -1)
				{
					shortname = filename.Substring(slash + 1);
				}
				return shortname;
			}
		}

		private void Init()
		{
			InitializeComponent();
			MouseMove += new System.Windows.Forms.MouseEventHandler(ImageForm_MouseMove);
			Resize += new EventHandler(ImageForm_Resize);

			// Only needed for selection/dragging, but establish these anyway
			MouseDown += new MouseEventHandler(ImageForm_MouseDown);
			MouseUp += new MouseEventHandler(ImageForm_MouseUp);
			KeyDown += new KeyEventHandler(ImageForm_KeyDown);
			this.QueryContinueDrag += new QueryContinueDragEventHandler(ImageForm_QueryContinueDrag);

			// Set up drag/drop
			this.DragOver += new DragEventHandler(ImageForm_DragOver);
			this.DragLeave += new EventHandler(ImageForm_DragLeave);
			this.DragDrop += new DragEventHandler(ImageForm_DragDrop);

			// Set a flag to cancel window erasing
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
				ControlStyles.DoubleBuffer, true);

			// Set the title correctly
			SetTitle();
			// Initial paint so the layout values are set before the first mouse event.
			ImageForm_Resize(null, null);
		}

		private void ImageForm_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			// A press with no selection starts one at the hovered tile; a press inside an existing
			// selection starts a drag, and a press elsewhere clears it.
			if (selected == null)
			{
				if (tilehover != null)
				{
					selected = new Point[2];
					selected[0] = tilehover.Value;
					selected[1] = tilehover.Value;
					selecting = true;
				}
			}
			else
			{
				// Drag check
				bool clear = true;
				if (tilehover != null)
				{
					int min, max;
					GetSelectedRange(out min, out max);
					if (bmp.PointToId(tilehover.Value) >= min && bmp.PointToId(tilehover.Value) <= max)
					{
						// Start a drag, with this clicked in the range
						tilehover = null;
						dragging = true;
						List<RawBitmap> lstbmps = bmp.GetList(min, max);
						DragDropEffects effect = DoDragDrop(lstbmps, DragDropEffects.All);
						// DoDragDrop blocks until the drop ends, and a drop on this same form runs
						// ImageForm_DragDrop first, which may shift or clear the selection, so the
						// range is re-read here before deleting the source tiles.
						if ((effect & DragDropEffects.Move) != 0 && selected != null)
						{
							// Move, not copy. Check subsequently, because ImageForm_DragOver
							// might have changed the selection 
							GetSelectedRange(out min, out max);
							bmp.DeleteRange(min, max);
						}
						dragging = false;
						SetTitle();
						// None means the button was released without a drop, so the existing
						// selection is kept instead of cleared.
						if (effect == DragDropEffects.None)
						{
							// Didn't do drag. New selection on mouse up
							clear = false;
						}
					}
				}
				if (clear)
				{
					selected = null;
				}
			}
			Refresh();
		}

		private void ImageForm_MouseUp(object sender, MouseEventArgs e)
		{
			selecting = false;
		}

		private void ImageForm_MouseMove(object sender, MouseEventArgs e)
		{
			// Control.MousePosition is in screen coordinates, matching what ScreenToTile expects,
			// rather than the client coordinates in e.
			tilehover = ScreenToTile(Control.MousePosition);
			if (tilehover != null && selecting)
			{
				// While the button is held, the second end follows the mouse; the first end stays
				// at the tile pressed.
				selected[1] = tilehover.Value;
			}
			Refresh();
		}

		private void ImageForm_KeyDown(object sender, KeyEventArgs e)
		{
			// Deleting is ignored while the selection is still being drawn with the mouse.
			if (e.KeyData == Keys.Back && selected != null && !selecting)
			{
				int min, max;
				GetSelectedRange(out min, out max);
				bmp.DeleteRange(min, max);
				SetTitle();
				selected = null;
				Refresh();
			}
		}

		private void ImageForm_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			Refresh();
		}

		private void ImageForm_DragOver(object sender, DragEventArgs e)
		{
			// Valid if dragged over and the items are correct sized tiles
			List<RawBitmap> lstbmps = e.Data.GetData(typeof(List<RawBitmap>)) as List<RawBitmap>;

			// ScreenToTile and GetEdgeAt take screen coordinates; DragEventArgs X and Y are
			// already in screen coordinates.
			inserttile = ScreenToTile(new Point(e.X, e.Y));
			insertedge = GetEdgeAt(new Point(e.X, e.Y));
			if (inserttile != null && lstbmps != null)
			{
				int min, max;
				GetSelectedRange(out min, out max);
				int id = bmp.PointToId(inserttile.Value);
				// Only the first tile's size is checked; the dropped list is taken to have uniform
				// tile sizes.
				if (lstbmps[0].Width != bmp.TileWidth || lstbmps[0].Height != bmp.TileHeight)
				{
					// Size mismatch => No
					e.Effect = DragDropEffects.None;
				}
				else if (dragging && id >= min && id <= max)
				{
					// Within the dragged range => No
					e.Effect = DragDropEffects.None;
				}
				else if ((e.KeyState & 8) != 0)	// CTRL signals a copy
				{
					e.Effect = DragDropEffects.Copy;
				}
				else
				{
					e.Effect = DragDropEffects.Move;
				}
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
			Refresh();
		}

		private void ImageForm_DragLeave(object sender, EventArgs e)
		{
			inserttile = null;
			Refresh();
		}

		private void ImageForm_DragDrop(object sender, DragEventArgs e)
		{
			// Get, and insert, the bitmaps
			List<RawBitmap> lstbmps = e.Data.GetData(typeof(List<RawBitmap>)) as List<RawBitmap>;

			if (inserttile != null && lstbmps != null)
			{
				int id = bmp.PointToId(inserttile.Value);
				// Dropping on the right half of a tile inserts after it, so the target id moves
				// one place on.
				if (insertedge == EdgeType.After)
				{
					id++;
				}
				bmp.InsertRange(id, lstbmps);
				// If the selection was at or after this point, move it up
				if (selected != null)
				{
					for (int k = 0; k < 2; k++)
					{
						int selid = bmp.PointToId(selected[k]);
						if (selid >= id)
						{
							// Tiles at or after the insertion point shift forward by the inserted count,
							// e.g. inserting 3 tiles at id 5 moves a selected end at id 8 to id
							// 11.
							selected[k] = bmp.IdToPoint(selid + lstbmps.Count);
						}
					}
					// Check if it is now off the page and clear selection if so
					if (bmp.PointToId(selected[0]) >= bmp.GridX * bmp.GridY || bmp.PointToId(selected[1]) >= bmp.GridX * bmp.GridY)
					{
						selected = null;
					}
				}
			}
			// Erase marker
			SetTitle();
			inserttile = null;
			// During a drag from this form, QueryContinueDrag keeps repainting, and MouseDown
			// repaints once DoDragDrop returns.
			if (!dragging)	// A drag will handle the OnPaint itself
			{
				Refresh();
			}
		}

		private void ImageForm_Resize(object sender, EventArgs e)
		{
			Refresh();
		}

		private void ImageForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (bmp.Changed)
			{
				// Warn user before closing
				DialogResult res = MessageBox.Show("The image \"" +
					ShortName + "\" has been modified.\n\nDo you want to save the changes?", "Tiletastic", MessageBoxButtons.YesNoCancel);
				// Choosing Yes keeps the form open when saving returns false, such as when the
				// dialog is cancelled.
				if (res == DialogResult.Yes && !Save())
				{
					// Save cancelled => don't close
					e.Cancel = true;
				}
				if (res == DialogResult.Cancel)
				{
					e.Cancel = true;
				}
			}
		}

		private void ImageForm_FormClosed(object sender, FormClosedEventArgs e)
		{
		}

		/// <summary>
		/// scale, tlx and tly are set here and read by ScreenToTile, TileToClient and the Scr*
		/// properties, so hit testing uses the layout from the last paint.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Proportions of image and window
			float imgprop = (float)bmp.Width / bmp.Height;
			float scrprop = (float)ClientSize.Width / ClientSize.Height;
			if (imgprop > scrprop)
			{
				// Main limit is width
				scale = (float)ClientSize.Width / bmp.Width;
				tlx = 0;
				tly = (ClientSize.Height - (int)(bmp.Height * scale)) / 2;
			}
			else
			{
				scale = (float)ClientSize.Height / bmp.Height;
				tlx = (ClientSize.Width - (int)(bmp.Width * scale)) / 2;
				tly = 0;
			}

			// Paint the tiled image
			Pen pen = new Pen(Color.LightGray);
			for (int y = 0; y < bmp.GridY; y++)
			{
				for (int x = 0; x < bmp.GridX; x++)
				{
					// Draw this bitmap
					Point pt = new Point(x, y);
					Point ptw = TileToClient(pt);
					bmp.Draw(e.Graphics, pt, new Rectangle(ptw.X, ptw.Y, (int)ScrTileWidth, (int)ScrTileHeight));

					// Draw frame round it
					DrawRect(e.Graphics, pen, pt);
				}
			}
			pen.Dispose();

			// Draw a mouse hover border box
			if (tilehover != null)
			{
				pen = new Pen(Color.White);
				DrawRect(e.Graphics, pen, tilehover.Value);
				pen.Dispose();
			}

			// Draw selection range
			if (selected != null)
			{
				int min, max;
				GetSelectedRange(out min, out max);
				Pen rpen;
				if (dragging)
				{
					// Cycle colour to make it obvious that you can drag from the selected blocks
					int c = (int)((DateTime.Now.Ticks / 25600) & 0x1ff);	// Ticks are 100ns => 2.56ms steps/1.3s cycle
					// Folding 256..511 back down to 255..0 makes the colour ramp up and down
					// instead of jumping from blue back to red.
					if (c >= 256)
					{
						c = 511 - c;
					}
					rpen = new Pen(Color.FromArgb(c, 0, 255 - c));
				}
				else
				{
					rpen = new Pen(Color.Red);
				}
				for (int id = min; id <= max; id++)
				{
					DrawRect(e.Graphics, rpen, bmp.IdToPoint(id));
				}
				rpen.Dispose();
			}
		}

		private void DrawRect(Graphics g, Pen pen, Point pt)
		{
			Point ptw = TileToClient(pt);
			g.DrawRectangle(pen, new Rectangle(ptw.X, ptw.Y, (int)ScrTileWidth, (int)ScrTileHeight));
		}

		/// <summary>
		/// Returns -1 for both ends when nothing is selected, so range checks against real ids
		/// never match.
		/// </summary>
		private void GetSelectedRange(out int minid, out int maxid)
		{
			if (selected == null)
			{
				minid = -1;
				maxid = -1;
				return;
			}
			int id1 = bmp.PointToId(selected[0]);
			int id2 = bmp.PointToId(selected[1]);
			minid = Math.Min(id1, id2);
			maxid = Math.Max(id1, id2);
		}

		#endregion // private

		#region private

		float ScrWidth
		{
			get { return bmp.Width * scale; }
		}

		float ScrHeight
		{
			get { return bmp.Height * scale; }
		}

		float ScrTileWidth
		{
			get { return bmp.TileWidth * scale; }
		}

		float ScrTileHeight
		{
			get { return bmp.TileHeight * scale; }
		}

		Point? ScreenToTile(Point scrpos)
		{
			Point clientpos = PointToClient(scrpos);
			Point pt = new Point();
			pt.X = clientpos.X - tlx;
			pt.Y = clientpos.Y - tly;
			// Checked before dividing, because integer truncation toward zero would map small
			// negative offsets onto tile 0.
			if (pt.X < 0 || pt.Y < 0)
			{
				return null;
			}
			pt.X = (int)(pt.X / ScrTileWidth);
			pt.Y = (int)(pt.Y / ScrTileHeight);
			if (pt.X >= bmp.GridX || pt.Y >= bmp.GridY)
			{
				return null;
			}
			return pt;
		}

		Point TileToClient(Point pt)
		{
			int sx = tlx + (int)(pt.X * ScrTileWidth);
			int sy = tly + (int)(pt.Y * ScrTileHeight);
			// If we're in insert mode, offset this point if it's on the same line
			// to leave a space for the insertion
			if (inserttile != null)
			{
				if (pt.Y == inserttile.Value.Y)
				{
					// Tiles on the insert row right of the gap move right by a quarter tile and
					// the rest move left, opening a visible gap of half a tile at the drop edge.
					if (pt.X > inserttile.Value.X || (pt.X == inserttile.Value.X &&
						insertedge == EdgeType.Before))
					{
						sx += (int)(ScrTileWidth / 4);
					}
					else
					{
						sx -= (int)(ScrTileWidth / 4);
					}
				}
			}
			return new Point(sx, sy);
		}

		EdgeType GetEdgeAt(Point scrpos)
		{
			Point clientpos = PointToClient(scrpos);
			Point pt = new Point();
			pt.X = clientpos.X - tlx;
			pt.Y = clientpos.Y - tly;
			// Only the horizontal position decides the edge; the vertical offset is not used.
			if ((pt.X % ScrTileWidth) < ScrTileWidth / 2)
			{
				return EdgeType.Before;
			}
			else
			{
				return EdgeType.After;
			}
		}
		#endregion // private
		#endregion // overrides

		#region generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        #region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ImageForm
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(741, 507);
			this.Name = "ImageForm";
			this.ShowIcon = false;
			this.Text = "Form1";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ImageForm_FormClosed);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ImageForm_FormClosing);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion // generated code
	}
}
