using System;

namespace FendaFen
{
	public sealed partial class ImageFormat
	{
		/// <summary>
		/// Two formats are equal when width, height, color format and image modifier all match;
		/// null equals only null.
		/// </summary>
		public static unsafe bool operator ==(ImageFormat f_left, ImageFormat f_right)
		{
			if (Object.ReferenceEquals(f_left, f_right))
			{
				return true;
			}
			if (Object.ReferenceEquals(f_left, null) || Object.ReferenceEquals(f_right, null))
			{
				return false;
			}
			Int32* left = (Int32*)f_left.mp_format.Pointer();
			Int32* right = (Int32*)f_right.mp_format.Pointer();
			return left[0] == right[0] && left[1] == right[1] && left[2] == right[2] && left[3] == right[3];
		}

		public static bool operator !=(ImageFormat f_left, ImageFormat f_right)
		{
			return !(f_left == f_right);
		}
	}//class ImageFormat
}//namespace FendaFen
