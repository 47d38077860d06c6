using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace LanriDor.AppMon.AmAdminConsole
{
	/// <summary>
	/// User interface helpers.
	/// </summary>
	public class CUI
	{
		public class Imagelist
		{
			/// <summary>
			/// Adds the image to the list at the list's image size, keeping its alpha channel.
			/// </summary>
			public static void AddFromImage(Image image, ImageList list)
			{
				Bitmap bitmap = new Bitmap(list.ImageSize.Width, list.ImageSize.Height, PixelFormat.Format32bppArgb);
				Graphics g = Graphics.FromImage(bitmap);
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.DrawImage(image, 0, 0, bitmap.Width, bitmap.Height);
				g.Dispose();
				list.Images.Add(bitmap);
			}
		}
	}
}
