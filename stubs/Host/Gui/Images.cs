// Stand-in for the host application's composite image support (Quest.Toad.Controls):
// CompositeImageManager and EnumBWConversionMode.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Quest.Toad.Util;

namespace Quest.Toad.Controls
{
	public enum EnumBWConversionMode { None, Slight }

	/// <summary>
	/// Draws images of Global.ImageList on top of each other (the last index at the bottom) into a
	/// new image appended to that list, and returns its index; the same request gives the same index.
	/// </summary>
	public static class CompositeImageManager
	{
		private static readonly Dictionary<string, int> made = new Dictionary<string, int>();

		public static int CompositeImageIndex(params int[] indexes)
		{
			return CompositeImageIndex(EnumBWConversionMode.None, indexes);
		}

		public static int CompositeImageIndex(EnumBWConversionMode mode, params int[] indexes)
		{
			string key = mode + ":" + string.Join(",", indexes);
			lock (made)
			{
				int index;
				if (made.TryGetValue(key, out index))
					return index;
				var list = Global.ImageList;
				var bitmap = new Bitmap(list.ImageSize.Width, list.ImageSize.Height);
				using (var g = Graphics.FromImage(bitmap))
				using (var attributes = new ImageAttributes())
				{
					if (mode == EnumBWConversionMode.Slight)
					{
						// Half way to grey.
						float a = 0.5f + 0.5f * 0.3f, b = 0.5f * 0.59f, c = 0.5f * 0.11f, d = 0.5f * 0.3f;
						attributes.SetColorMatrix(new ColorMatrix(new[]
						{
							new[] { a, d, d, 0f, 0f },
							new[] { b, 0.5f + b, b, 0f, 0f },
							new[] { c, c, 0.5f + c, 0f, 0f },
							new[] { 0f, 0f, 0f, 1f, 0f },
							new[] { 0f, 0f, 0f, 0f, 1f },
						}));
					}
					var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
					for (int i = indexes.Length - 1; i >= 0; i--)
						g.DrawImage(list.Images[indexes[i]], rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, attributes);
				}
				list.Images.Add(bitmap);
				index = list.Images.Count - 1;
				made[key] = index;
				return index;
			}
		}
	}
}
