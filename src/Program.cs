using System;
using System.Drawing;
using System.Windows.Forms;

namespace Tiletastic
{
	static class Program
	{
		// Each IMAGE TILEWIDTH TILEHEIGHT opens one window; an IMAGE of - is a new sheet of 8 x 8 tiles
		[STAThread]
		static void Main(string[] args)
		{
			if (args.Length == 0 || args.Length % 3 != 0)
			{
				Console.Error.WriteLine("usage: Tiletastic IMAGE TILEWIDTH TILEHEIGHT [IMAGE TILEWIDTH TILEHEIGHT ...] (IMAGE - is a new sheet)");
				Environment.Exit(1);
			}
			int open = 0;
			for (int i = 0; i < args.Length; i += 3)
			{
				int tilewidth = int.Parse(args[i + 1]);
				int tileheight = int.Parse(args[i + 2]);
				string filename = args[i] == "-" ? null : args[i];
				EditBitmap img;
				using (Bitmap src = filename == null ? new Bitmap(8 * tilewidth, 8 * tileheight) : new Bitmap(filename))
				{
					img = new EditBitmap(src, tilewidth, tileheight);
				}
				ImageForm form = new ImageForm(img, filename);
				open++;
				// The program ends when the last window is closed
				form.FormClosed += delegate
				{
					if (--open == 0)
					{
						Application.ExitThread();
					}
				};
				form.Show();
			}
			Application.Run();
		}
	}
}
