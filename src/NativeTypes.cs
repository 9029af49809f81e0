using System;
using System.Runtime.InteropServices;

namespace FendaFen
{
	/// <summary>
	/// The one-byte return value of the native calls, 1 (True) on success. It converts to int,
	/// so `_DalnoVanRetVal.True != retval` compares the byte.
	/// </summary>
	internal struct _DalnoVanRetVal
	{
		private byte m_value;

		internal static readonly _DalnoVanRetVal True = new _DalnoVanRetVal { m_value = 1 };

		public static implicit operator int(_DalnoVanRetVal f_retval)
		{
			return f_retval.m_value;
		}
	}//struct _DalnoVanRetVal

	/// <summary>
	/// The 16-byte native format block: width, height, color format and image modifier.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct _DalnoVanImageFormat
	{
		internal Int32 m_width;
		internal Int32 m_height;
		internal Int32 m_color_format;
		internal Int32 m_image_modifier;
	}//struct _DalnoVanImageFormat

	/// <summary>
	/// Keeps one native format block at an address that does not move.
	/// </summary>
	internal sealed unsafe class DalnoVanImageFormatContainer
	{
		private _DalnoVanImageFormat* mp_format;

		internal DalnoVanImageFormatContainer()
		{
			mp_format = (_DalnoVanImageFormat*)Marshal.AllocHGlobal(sizeof(_DalnoVanImageFormat));
			*mp_format = new _DalnoVanImageFormat();
		}

		~DalnoVanImageFormatContainer()
		{
			Marshal.FreeHGlobal((IntPtr)mp_format);
		}

		public _DalnoVanImageFormat* Pointer()
		{
			return mp_format;
		}
	}//class DalnoVanImageFormatContainer

	/// <summary>
	/// The native image: its format block, buffer, pitch and frame counter.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct _DalnoVanImage
	{
		internal _DalnoVanImageFormat m_image_format;
		internal IntPtr mp_buffer;
		internal Int32 m_pitch;
		internal UInt32 m_frame_counter;
	}//struct _DalnoVanImage

	/// <summary>
	/// Opaque native types, used only behind pointers.
	/// </summary>
	internal struct DalnoVanUsbCamDeviceInternal
	{
	}
	internal struct IDeviceInternal
	{
	}
	internal struct IUnknown
	{
	}

	/// <summary>
	/// Native memory holding a Device's GCHandle, handed to the native device callback as its
	/// user data.
	/// </summary>
	internal struct NoGcDeviceHandle
	{
		internal IntPtr m_handle;
	}
}//namespace FendaFen
