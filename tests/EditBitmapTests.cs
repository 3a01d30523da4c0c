using Xunit;

namespace Tiletastic.Tests
{
	public class EditBitmapTests
	{
		[Fact]
		public void MoveWithinFullSheetLosesNoTile()
		{
			EditBitmap img = Sheets.Numbered(4, 4, 16);
			// Tiles 0 and 1 before tile 15: the insert pushes 15 off the page, the delete brings it back
			img.InsertRange(15, img.GetList(0, 1));
			img.DeleteRange(0, 1);
			Assert.Equal(new[] { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 0, 1, 15 }, Sheets.Order(img));
		}
	}
}
