/*
 * Checks that the main window's image list holds 26 images and that ImageIndex gives each object
 * class its position, with an unknown class or a class named in different case falling back to 16.
 */
using System.Windows.Forms;
using TelraLin.ImgLib;
using Xunit;

namespace TelraLin.Tests
{
	public class ImageLibraryTests
	{
		[Fact]
		public void ImageListAndClassPositions()
		{
			ImageList images = ImageLibrary.frmMainImages();
			Assert.Equal(26, images.Images.Count);
			Assert.Equal(10, ImageLibrary.ImageIndex("user", images));
			Assert.Equal(9, ImageLibrary.ImageIndex("organizationalUnit", images));
			Assert.Equal(3, ImageLibrary.ImageIndex("lostAndFound", images));
			Assert.Equal(19, ImageLibrary.ImageIndex("nTFRSSubscriber", images));
			Assert.Equal(16, ImageLibrary.ImageIndex("noSuchClass", images));
			Assert.Equal(16, ImageLibrary.ImageIndex("User", images));
		}
	}
}
