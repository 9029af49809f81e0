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
			_DalnoVanImageFormat* left = f_left.mp_format.Pointer();
			_DalnoVanImageFormat* right = f_right.mp_format.Pointer();
			return left->m_width == right->m_width && left->m_height == right->m_height
				&& left->m_color_format == right->m_color_format && left->m_image_modifier == right->m_image_modifier;
		}

		public static bool operator !=(ImageFormat f_left, ImageFormat f_right)
		{
			return !(f_left == f_right);
		}
	}//class ImageFormat
}//namespace FendaFen
