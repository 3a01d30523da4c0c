/*
 * Subclasses ImageForm so its protected handlers can be called directly, moves the real cursor
 * over a tile and feeds the form made-up mouse, drag and key events. Sheets.Numbered builds a
 * sheet whose tiles carry numbers, and Sheets.Order reads them back, so each test checks the tile
 * order and window title after an edit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tiletastic.Tests
{
	// Drives ImageForm's own handlers on a shown form; needs a display (xvfb-run)
	public class ImageFormTests
	{
		class TestForm : ImageForm
		{
			public TestForm(EditBitmap img, string filename) : base(img, filename)
			{
				// Showing and refreshing here gives the form a laid-out client area, which At
				// needs for ClientSize and PointToScreen.
				Show();
				Refresh();
			}

			// Screen point in tile id, fx of the way across it (under a half is the left half)
			public Point At(int id, float fx)
			{
				Point pt = Image.IdToPoint(id);
				// The sheet is fitted whole and centred. For a 200 x 100 client and a 64 x 64
				// sheet, scale is min(3.125, 1.5625) = 1.5625, so tlx = (200 - 100) / 2 = 50 and
				// tly = 0.
				float scale = Math.Min((float)ClientSize.Width / Image.Width, (float)ClientSize.Height / Image.Height);
				float tlx = (ClientSize.Width - Image.Width * scale) / 2;
				float tly = (ClientSize.Height - Image.Height * scale) / 2;
				return PointToScreen(new Point((int)(tlx + (pt.X + fx) * Image.TileWidth * scale),
					(int)(tly + (pt.Y + 0.5f) * Image.TileHeight * scale)));
			}

			void Hover(int id)
			{
				Cursor.Position = At(id, 0.5f);
				// The event's own coordinates are zero, so the position reaches the form only
				// through Cursor.Position.
				OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
			}

			// Press on first, drag to last, release
			public void Select(int first, int last)
			{
				Hover(first);
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
				Hover(last);
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
			}

			// Drags tiles over tile id at fx and drops them there if the form allows it
			public DragDropEffects Drop(List<RawBitmap> tiles, int id, float fx, int keystate)
			{
				Point pt = At(id, fx);
				// A keystate of 8 is the Ctrl bit. The effect starts as None, and the drop happens
				// only if OnDragOver sets an effect, as a real drag would.
				DragEventArgs e = new DragEventArgs(new DataObject(tiles), keystate, pt.X, pt.Y,
					DragDropEffects.All, DragDropEffects.None);
				OnDragOver(e);
				if (e.Effect != DragDropEffects.None)
				{
					OnDragDrop(e);
				}
				return e.Effect;
			}

			public void Backspace()
			{
				OnKeyDown(new KeyEventArgs(Keys.Back));
			}
		}

		static int[] Range(params int[][] runs)
		{
			// Each run is an inclusive pair, so Range({0, 4}, {7, 15}) gives 0 to 4 followed by 7
			// to 15.
			return runs.SelectMany(run => Enumerable.Range(run[0], run[1] - run[0] + 1)).ToArray();
		}

		[Fact]
		public void BackspaceDeletesSelectionAndMarksTitle()
		{
			using (TestForm form = new TestForm(Sheets.Numbered(4, 4, 16), "sheet.png"))
			{
				Assert.Equal("sheet.png", form.Text);
				form.Select(5, 6);
				form.Backspace();
				// Tiles 5 and 6 go, later tiles close up, and two blank tiles (-1) fill the end of
				// the page.
				Assert.Equal(Range(new[] { 0, 4 }, new[] { 7, 15 }).Concat(new[] { -1, -1 }), Sheets.Order(form.Image));
				Assert.Equal("sheet.png*", form.Text);
			}
		}

		[Fact]
		public void MoveDropsSelectionElsewhereThenDeletesIt()
		{
			using (TestForm form = new TestForm(Sheets.Numbered(4, 4, 16), "sheet.png"))
			{
				form.Select(1, 2);
				// The left quarter of tile 12 puts the copy before 12. The selection 1 to 2 lies
				// before that point, so Backspace still removes the originals.
				Assert.Equal(DragDropEffects.Move, form.Drop(form.Image.GetList(1, 2), 12, 0.25f, 0));
				form.Backspace();
				Assert.Equal(Range(new[] { 0, 0 }, new[] { 3, 11 }, new[] { 1, 2 }, new[] { 12, 15 }), Sheets.Order(form.Image));
			}
		}

		[Fact]
		public void MoveOntoRightHalfOfTileJustBeforeKeepsTiles()
		{
			using (TestForm form = new TestForm(Sheets.Numbered(4, 4, 16), "sheet.png"))
			{
				form.Select(9, 10);
				// The right half of tile 8 is the gap just before tile 9, where the selection
				// already sits, so the order ends unchanged.
				Assert.Equal(DragDropEffects.Move, form.Drop(form.Image.GetList(9, 10), 8, 0.75f, 0));
				form.Backspace();
				Assert.Equal(Range(new[] { 0, 15 }), Sheets.Order(form.Image));
			}
		}

		[Fact]
		public void DropRefusesOtherTileSizeAndCopiesWithCtrl()
		{
			using (TestForm source = new TestForm(Sheets.Numbered(4, 4, 16), "sheet.png"))
			using (TestForm small = new TestForm(Sheets.Numbered(4, 4, 16, 8), "small.png"))
			using (TestForm blank = new TestForm(Sheets.Numbered(4, 4, 0), null))
			{
				source.Select(1, 2);
				List<RawBitmap> tiles = source.Image.GetList(1, 2);
				// The small sheet has 8-pixel tiles, so 16-pixel tiles are refused and it stays
				// unchanged.
				Assert.Equal(DragDropEffects.None, small.Drop(tiles, 0, 0.25f, 0));
				Assert.False(small.Image.Changed);
				Assert.Equal(DragDropEffects.Copy, blank.Drop(tiles, 0, 0.25f, 8));
				Assert.Equal(new[] { 1, 2 }.Concat(Enumerable.Repeat(-1, 14)), Sheets.Order(blank.Image));
				Assert.Equal("Untitled*", blank.Text);
				Assert.Equal(Range(new[] { 0, 15 }), Sheets.Order(source.Image));
			}
		}

		[Fact]
		public void SaveWritesEditedPngAndClearsMark()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			string filename = Path.Combine(dir, "sheet.png");
			using (TestForm form = new TestForm(Sheets.Numbered(4, 4, 16), filename))
			{
				form.Select(0, 0);
				form.Backspace();
				Assert.EndsWith("*", form.Text);
				Assert.True(form.Save());
				Assert.False(form.Text.EndsWith("*"));
			}
			using (Bitmap saved = new Bitmap(filename))
			{
				// Tile 0 is gone from the saved file, and the last tile is blank.
				Assert.Equal(Range(new[] { 1, 15 }).Concat(new[] { -1 }), Sheets.Order(new EditBitmap(saved, 16, 16)));
			}
			Directory.Delete(dir, true);
		}

		[Fact]
		public void SaveAsReportsFailedSave()
		{
			using (TestForm form = new TestForm(Sheets.Numbered(4, 4, 16), null))
			using (Timer timer = new Timer())
			{
				form.Select(0, 0);
				form.Backspace();
				// Answers the Save As dialog with a name too long to be written
				timer.Tick += (sender, e) =>
				{
					// The timer ticks on the UI thread while the modal Save As dialog pumps
					// messages, so it can find the dialog by its title.
					Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Save As");
					if (dialog != null)
					{
						timer.Stop();
						dialog.ActiveControl.Text = new string('a', 300) + ".png";
						dialog.AcceptButton.PerformClick();
					}
				};
				timer.Start();
				Assert.False(form.Save());
				// After a failed save, the title keeps its change mark.
				Assert.Equal("Untitled*", form.Text);
			}
		}
	}
}
