using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace FendaFen
{
//==============================================================================
//	PUBLIC CLASSES
//==============================================================================
//
	/// <summary>
	/// This class is used to access DalnoVanUsbCam.dll functions.
	/// </summary>
	[Browsable(false)]
	[Obsolete]
	public class _obsolete_DalnoVanUsbCam : MarshalByRefObject
	{
		//
		// static public property methods
		//
		/// <summary>
		/// Use Device.TargetFormatList(1) and PropId.CONVERTER_BAYER_HQ_B instead!
		/// </summary>
		[Browsable(false)]
		[System.Obsolete("Use Device.TargetFormatList(1) and PropId.CONVERTER_BAYER_HQ_B instead!")]
		static public unsafe bool BayerHQ
		{
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				// Any result other than success is turned into an exception; the native side is
				// asked afterwards why the call failed.
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamSetBayerHQ(((UInt32)(value ? 1 : 0))))
				{
					// The HRESULT starts as a generic failure and is replaced by a
					// trigger-specific code. Stall is checked after timeout, so if both flags
					// report true the stall code wins.
					int hr = (int)ErrorNumber.E_GENERIC;
					if (NativeMethods.DalnoVanUsbCamLastErrorWasTriggerTimeout() != 0u)
					{
						hr = (int)ErrorNumber.E_TRIGGER_TIMEOUT;
					}
					if (NativeMethods.DalnoVanUsbCamLastErrorWasTriggerStall() != 0u)
					{
						hr = (int)ErrorNumber.E_TRIGGER_STALL;
					}
					// The native error text is read as an ANSI string, so it has to be read before
					// any further native call can replace it.
					throw new Exception(Marshal.PtrToStringAnsi(new IntPtr(NativeMethods.DalnoVanUsbCamGetLastError())), hr);
				}
			}
		}

		private protected _obsolete_DalnoVanUsbCam()
		{
		}
	}//class _obsolete_DalnoVanUsbCam

	/// <summary>
	/// A COM device.
	/// </summary>
	[Browsable(false)]
	[Obsolete]
	public class _obsolete_Device : MarshalByRefObject
	{
		internal unsafe DalnoVanUsbCamDeviceInternal* m_device;

		internal unsafe IDeviceInternal* mp_device_owner;

		internal unsafe IUnknown* mp_com_device;

		internal LocalDataStoreSlot mp_last_callback_exception;

		/// <summary>
		/// Update the Device's SourceFormat list.
		/// </summary>
		/// <remarks>
		/// <p>
		/// Queries the camera for the available video formats and updates the list in <see cref="Device"/> instance.
		/// </p>
		/// <note>
		/// Currently the list shows only the current camera source image format.
		/// </note>
		/// </remarks>
		/// <exception cref="FendaFen.Exception">
		/// <p>
		/// If exception occurs:
		/// </p>
		/// <list type="bullet">
		/// <item>
		/// Call <see cref="FendaFen.Exception.Description"/> to get a detailed exception description.
		/// </item>
		/// </list>
		/// </exception>
		[System.Obsolete("The Source Format list only contains the current Source Format", false)]
		[Browsable(false)]
		public unsafe void UpdateSourceFormatList()
		{
			if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamUpdateSourceFormatList(m_device))
			{
				int hr = (int)ErrorNumber.E_GENERIC;
				if (NativeMethods.DalnoVanUsbCamLastErrorWasTriggerTimeout() != 0u)
				{
					hr = (int)ErrorNumber.E_TRIGGER_TIMEOUT;
				}
				if (NativeMethods.DalnoVanUsbCamLastErrorWasTriggerStall() != 0u)
				{
					hr = (int)ErrorNumber.E_TRIGGER_STALL;
				}
				throw new Exception(Marshal.PtrToStringAnsi(new IntPtr(NativeMethods.DalnoVanUsbCamGetLastError())), hr);
			}
			// Exceptions thrown inside callbacks are parked in a thread-local slot instead of
			// crossing the native boundary. They are rethrown here, after a successful native
			// call, and the slot is cleared first so the same exception is not raised twice.
			object data = Thread.GetData(mp_last_callback_exception);
			if (data != null)
			{
				Thread.SetData(mp_last_callback_exception, null);
				throw (Exception)data;
			}
		}

		/// <summary>
		/// Use SourceFormat(1) instead!
		/// </summary>
		[Browsable(false)]
		[System.Obsolete("Use SourceFormat(1) instead!")]
		public unsafe ImageFormat SourceFormat
		{
			set
			{
				if (value == null)
				{
					throw new Exception("condition \"format is_not nullptr\" is not met", (int)ErrorNumber.E_GENERIC);
				}
				// The native call receives a copy of the 16-byte format block, not a pointer to
				// it, so later changes to the ImageFormat do not reach the device.
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamSetSourceFormat(m_device, *value.mp_format.Pointer()))
				{
					int hr = (int)ErrorNumber.E_GENERIC;
					if (NativeMethods.DalnoVanUsbCamLastErrorWasTriggerTimeout() != 0u)
					{
						hr = (int)ErrorNumber.E_TRIGGER_TIMEOUT;
					}
					if (NativeMethods.DalnoVanUsbCamLastErrorWasTriggerStall() != 0u)
					{
						hr = (int)ErrorNumber.E_TRIGGER_STALL;
					}
					throw new Exception(Marshal.PtrToStringAnsi(new IntPtr(NativeMethods.DalnoVanUsbCamGetLastError())), hr);
				}
				object data = Thread.GetData(mp_last_callback_exception);
				if (data != null)
				{
					Thread.SetData(mp_last_callback_exception, null);
					throw (Exception)data;
				}
			}
		}

		/// <summary>
		/// SourceFormatIndex is always 0!
		/// </summary>
		[System.Obsolete("SourceFormatIndex is always 0!")]
		[Browsable(false)]
		public unsafe int SourceFormatIndex
		{
			set
			{
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamSetSourceFormatIndex(m_device, (UInt32)value))
				{
					int hr = (int)ErrorNumber.E_GENERIC;
					if (NativeMethods.DalnoVanUsbCamLastErrorWasTriggerTimeout() != 0u)
					{
						hr = (int)ErrorNumber.E_TRIGGER_TIMEOUT;
					}
					if (NativeMethods.DalnoVanUsbCamLastErrorWasTriggerStall() != 0u)
					{
						hr = (int)ErrorNumber.E_TRIGGER_STALL;
					}
					throw new Exception(Marshal.PtrToStringAnsi(new IntPtr(NativeMethods.DalnoVanUsbCamGetLastError())), hr);
				}
				object data = Thread.GetData(mp_last_callback_exception);
				if (data != null)
				{
					Thread.SetData(mp_last_callback_exception, null);
					throw (Exception)data;
				}
			}
		}

		private EventHandler mp_source_format_list_changed;

		[Obsolete("Use SourceFormatChanged Event instead!")]
		[Browsable(false)]
		public event EventHandler SourceFormatListChanged
		{
			// Synchronized accessors lock on the instance, so subscribing and unsubscribing from
			// several threads cannot lose a handler.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				mp_source_format_list_changed = (EventHandler)Delegate.Combine(mp_source_format_list_changed, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				mp_source_format_list_changed = (EventHandler)Delegate.Remove(mp_source_format_list_changed, value);
			}
		}

		[SpecialName]
		protected void raise_SourceFormatListChanged(object sender, EventArgs e)
		{
			// The delegate is copied to a local first, so a handler removed on another thread
			// between the null check and the call cannot cause a null dereference.
			EventHandler eventHandler = mp_source_format_list_changed;
			if (eventHandler != null)
			{
				eventHandler.Invoke(sender, e);
			}
		}

		private protected _obsolete_Device()
		{
		}

	}//class _obsolete_Device

//==============================================================================
//	PUBLIC STRUCTS
//==============================================================================
//
	/// <summary>
	/// Internal device settings (version 1) data container.
	/// </summary>
	/// <remarks>
	/// <note type="warning">
	/// Do not use! - For internal use only!
	/// </note>
	/// </remarks>
	[Browsable(false)]
	[System.Obsolete("Use Property interface instead! See Device.PropertyValue property.")]
	public struct Settings1
	{
		public Rectangle Roi;
		public Size SensorSize;
		public Double ExposureTimeMs;
		public Double PixelClockMHz;
		public Byte RedGain;
		public Byte GreenGain;
		public Byte BlueGain;
		public Byte ResetLevel;
		public Byte PixelBiasVoltage;
		internal unsafe void FromDalnoVanSettings(_DalnoVanSettings1* fr_from)
		{
			// Reads the native settings block at fixed byte offsets: four UInt16 ROI values at
			// 0..6, two UInt16 sensor dimensions at 8 and 10, doubles at 16 and 24, then five
			// single bytes at 32..36. Offsets 12..15 are skipped, so the doubles start on an
			// 8-byte boundary.
			Roi = new Rectangle(*(UInt16*)fr_from, *(UInt16*)((IntPtr)fr_from + 2), *(UInt16*)((IntPtr)fr_from + 4), *(UInt16*)((IntPtr)fr_from + 6));
			SensorSize = new Size(*(UInt16*)((IntPtr)fr_from + 8), *(UInt16*)((IntPtr)fr_from + 10));
			ExposureTimeMs = *(Double*)((IntPtr)fr_from + 16);
			PixelClockMHz = *(Double*)((IntPtr)fr_from + 24);
			RedGain = *(Byte*)((IntPtr)fr_from + 32);
			GreenGain = *(Byte*)((IntPtr)fr_from + 33);
			BlueGain = *(Byte*)((IntPtr)fr_from + 34);
			ResetLevel = *(Byte*)((IntPtr)fr_from + 35);
			PixelBiasVoltage = *(Byte*)((IntPtr)fr_from + 36);
		}
		/// <summary>
		/// Writes the same layout back but never touches offsets 8..11, so SensorSize is read-only
		/// here and whatever the block already held there is kept. ROI values are narrowed to
		/// Int16, so a value above 32767 wraps to a negative number.
		/// </summary>
		internal unsafe void ToDalnoVanSettings(_DalnoVanSettings1* fr_to)
		{
			*(Int16*)fr_to = (Int16)Roi.Left;
			*(Int16*)((IntPtr)fr_to + 2) = (Int16)Roi.Top;
			*(Int16*)((IntPtr)fr_to + 4) = (Int16)Roi.Width;
			*(Int16*)((IntPtr)fr_to + 6) = (Int16)Roi.Height;
			*(Double*)((IntPtr)fr_to + 16) = ExposureTimeMs;
			*(Double*)((IntPtr)fr_to + 24) = PixelClockMHz;
			*(Byte*)((IntPtr)fr_to + 32) = RedGain;
			*(Byte*)((IntPtr)fr_to + 33) = GreenGain;
			*(Byte*)((IntPtr)fr_to + 34) = BlueGain;
			*(Byte*)((IntPtr)fr_to + 35) = ResetLevel;
			*(Byte*)((IntPtr)fr_to + 36) = PixelBiasVoltage;
		}

	}//struct Settings1

	/// <summary>
	/// Internal device settings (version 2) data container.
	/// </summary>
	/// <note type="warning">
	/// Do not use! - For internal use only!
	/// </note>
	[Browsable(false)]
	[System.Obsolete("Use Property interface instead! See Device.PropertyValue property.")]
	public struct Settings2
	{
		public Double IlluminationIntensity;
		internal unsafe void FromDalnoVanSettings(_DalnoVanSettings2* fr_from)
		{
			IlluminationIntensity = *(Double*)fr_from;
		}
		internal unsafe void ToDalnoVanSettings(_DalnoVanSettings2* fr_to)
		{
			*(Double*)fr_to = IlluminationIntensity;
		}
	}//struct Settings2

	/// <summary>
	/// Internal device settings (version 3) data container.
	/// </summary>
	/// <remarks>
	/// <note type="warning">
	/// Do not use! - For internal use only!
	/// </note>
	/// </remarks>
	[System.Obsolete("Use Property interface instead! See Device.PropertyValue property.")]
	[Browsable(false)]
	public struct Settings3
	{
		public Single Gamma;
		public Int16 Luminance;
		public Single Contrast;
		internal unsafe void FromDalnoVanSettings(_DalnoVanSettings3* fr_from)
		{
			Gamma = *(Single*)fr_from;
			// Luminance is an Int16 at offset 4, followed by two bytes of padding before Contrast
			// at offset 8.
			Luminance = *(Int16*)((IntPtr)fr_from + 4);
			Contrast = *(Single*)((IntPtr)fr_from + 8);
		}
		internal unsafe void ToDalnoVanSettings(_DalnoVanSettings3* fr_to)
		{
			*(Single*)fr_to = Gamma;
			*(Int16*)((IntPtr)fr_to + 4) = Luminance;
			*(Single*)((IntPtr)fr_to + 8) = Contrast;
		}
	}//struct Settings3

	/// <summary>
	/// Trigger settings data container.
	/// </summary>
	/// <remarks>
	/// <note type="warning">
	/// Do not use! - For internal use only!
	/// </note>
	/// </remarks>
	[System.Obsolete("Use Property interface instead! See Device.PropertyValue property.")]
	[Browsable(false)]
	public struct Settings6
	{
		public enum TriggerPolarity
		{
			TRIGGERPOLARITY_NEG_LEVEL = 3,
			TRIGGERPOLARITY_POS_LEVEL = 2,
			TRIGGERPOLARITY_NEG_EDGE = 1,
			TRIGGERPOLARITY_POS_EDGE = 0,
		}
		public TriggerPolarity Polarity;
		public Double DelayMs;
		internal unsafe void FromDalnoVanSettings(_DalnoVanSettings6* fr_from)
		{
			// The polarity is read as Int32 at offset 0 and the double at offset 8; offsets 4..7
			// are padding. Values outside 0..3 are cast without being checked.
			Polarity = (TriggerPolarity)(*(Int32*)fr_from);
			DelayMs = *(Double*)((IntPtr)fr_from + 8);
		}
		internal unsafe void ToDalnoVanSettings(_DalnoVanSettings6* fr_to)
		{
			*(Int32*)fr_to = (Int32)Polarity;
			*(Double*)((IntPtr)fr_to + 8) = DelayMs;
		}
	}//struct Settings6

	/// <summary>
	/// DalnoVanUsbCam property info.
	/// </summary>
	/// <remarks>No member of this data container is writeable.</remarks>
	public struct PropInfo
	{
		/// <summary>
		/// Property ID.
		/// </summary>
		public PropId Id;

		/// <summary>
		/// Property type.
		/// </summary>
		public System.Type Type;

		/// <summary>
		/// ID as string.
		/// </summary>
		public string IdString;

		/// <summary>
		/// Optional description of the standard properties.
		/// </summary>
		/// <remarks>Is empty for user properties.</remarks>
		public string Description;

		/// <summary>
		/// True if property is writeable.
		/// </summary>
		public Boolean Writeable;

		public override string ToString()
		{
			return IdString;
		}
	}//struct PropInfo

//==============================================================================
//	PUBLIC CLASSES
//==============================================================================
//
	/// <summary>
	/// An exception with error code.
	/// </summary>
	public sealed class Exception : System.Exception
	{
		/// <summary>
		/// Error message description.
		/// </summary>
		/// <remarks>
		/// Description and Exception.Message are literally equivalent.
		/// </remarks>
		public string Description
		{
			get
			{
				return this.Message;
			}
		}

		/// <summary>
		/// Number of the exception as Exception.ErrorNumber enum value.
		/// </summary>
		public ErrorNumber Number
		{
			get
			{
				// The stored HRESULT is cast directly, so codes with no matching ErrorNumber
				// member still come back as an unnamed enum value.
				return (ErrorNumber)this.HResult;
			}
		}

		/// <summary>
		/// CTOR for generic/system errors.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="hResult"></param>
		internal Exception(string message, int hResult) :
			base(message)
		{
			this.HResult = hResult;
		}

		/// <summary>
		/// CTOR for custom (non generic/system) exception that use inner exceptions.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="inner"></param>
		internal Exception(string message, System.Exception inner) :
			base(message + ": " + inner.Message, inner)
		{
			this.HResult = (int)ErrorNumber.E_GENERIC;
		}
	}

	/// <summary>
	/// An image format used to describe the image format of a device or a target format requested by the user.
	/// </summary>
	/// <p>
	/// An ImageFormat describes the dimensions and color format of a (raw) image.
	/// </p>
	public sealed partial class ImageFormat : ICloneable
	{
		internal DalnoVanImageFormatContainer mp_format;

		private string mp_description;

		/// <summary>
		/// Copies the four Int32 fields (width, height, colour format, modifier) into a new
		/// container, so the new instance never shares storage with the source.
		/// </summary>
		internal unsafe ImageFormat(_DalnoVanImageFormat* fcp_format, string fp_description)
		{
			mp_format = new DalnoVanImageFormatContainer();
			_DalnoVanImageFormat* format = mp_format.Pointer();
			format->m_width = fcp_format->m_width;
			format->m_height = fcp_format->m_height;
			format->m_color_format = fcp_format->m_color_format;
			format->m_image_modifier = fcp_format->m_image_modifier;
			// Calls Equals on fp_description, so a null description throws instead of being
			// stored.
			if (fp_description.Equals(String.Empty))
			{
				mp_description = String.Empty;
			}
			else
			{
				mp_description = fp_description;
			}
		}

		/// <summary>
		/// Creates a new ImageFormat object.
		/// </summary>
		/// <param name="size"></param>
		/// <param name="colorformat"></param>
		/// <param name="imagemodifier"></param>
		/// <returns></returns>
		public unsafe ImageFormat(Size size, ColorFormat colorformat, ImageModifier imagemodifier)
		{
			mp_format = new DalnoVanImageFormatContainer();
			// Zero is accepted as a size; only negative values are rejected, and nothing is
			// written in that case.
			if (size.Width >= 0 && size.Height >= 0)
			{
				_DalnoVanImageFormat* format = mp_format.Pointer();
				format->m_width = size.Width;
				format->m_height = size.Height;
				format->m_color_format = (Int32)colorformat;
				format->m_image_modifier = (Int32)imagemodifier;
				mp_description = String.Empty;
			}
			else
			{
				throw new Exception("Size must be non-negative", (int)ErrorNumber.E_GENERIC);
			}
		}

		/// <summary>
		/// Creates a new ImageFormat containing nonsense values.
		/// </summary>
		/// <returns></returns>
		public unsafe ImageFormat()
		{
			mp_format = new DalnoVanImageFormatContainer();
			_DalnoVanImageFormat* format = mp_format.Pointer();
			format->m_width = 0;
			format->m_height = 0;
			format->m_color_format = 0;
			format->m_image_modifier = 0;
			mp_description = String.Empty;
		}

		/// <summary>
		/// Gets or sets the image Size in pixels.
		/// </summary>
		/// <value></value>
		public unsafe System.Drawing.Size Size
		{
			set
			{
				if (value.Width >= 0 && value.Height >= 0)
				{
					_DalnoVanImageFormat* format = mp_format.Pointer();
					format->m_width = value.Width;
					format->m_height = value.Height;
					// Every setter and flip clears the description, because it would no longer
					// match the changed format.
					mp_description = String.Empty;
				}
				else
				{
					throw new Exception("Size must be non-negative", (int)ErrorNumber.E_GENERIC);
				}
			}

			get
			{
				_DalnoVanImageFormat* format = mp_format.Pointer();
				return new Size(format->m_width, format->m_height);
			}
		}

		/// <summary>
		/// Gets or sets the ColorFormat of the image.
		/// </summary>
		/// <value></value>
		public unsafe ColorFormat ColorFormat
		{
			set
			{
				mp_format.Pointer()->m_color_format = (Int32)value;

				mp_description = String.Empty;
			}

			get
			{
				return (ColorFormat)mp_format.Pointer()->m_color_format;
			}
		}

		/// <summary>
		/// Gets or sets the ImageModifier of the image.
		/// </summary>
		/// <value></value>
		public unsafe ImageModifier ImageModifier
		{
			set
			{
				mp_format.Pointer()->m_image_modifier = (Int32)value;

				mp_description = String.Empty;
			}

			get
			{
				return (ImageModifier)mp_format.Pointer()->m_image_modifier;
			}
		}

		public string Description
		{
			get
			{
				return mp_description;
			}
		}

		/// <summary>Converts this ImageFormat to a human-readable string.</summary>
		public sealed override unsafe string ToString()
		{
			_DalnoVanImageFormat* format = mp_format.Pointer();
			// Width and height are printed as unsigned values. For example, 640x480 with colour
			// format 1 prints "640x480 (" followed by the name of ColorFormat 1 and ")".
			return string.Format("{0}x{1} ({2})", (UInt32)format->m_width, (UInt32)format->m_height, (ColorFormat)format->m_color_format);
		}

		/// <summary>
		/// Convert this image format to the corresponcing System.Drawing.Imaging.PixelFormat value.
		/// </summary>
		/// <value></value>
		public unsafe System.Drawing.Imaging.PixelFormat ToPixelFormat()
		{
			// The 8-bit gray and Bayer formats all map to 8-bit indexed, and the 10-bit and 16-bit
			// gray and Bayer formats to 16-bit grey; any code not listed gives Undefined.
			switch (ColorFormat)
			{
			case ColorFormat.ARGB_4X8:
				return System.Drawing.Imaging.PixelFormat.Format32bppArgb;
			case ColorFormat.BGR_3X8:
				return System.Drawing.Imaging.PixelFormat.Format24bppRgb;
			case ColorFormat.RGB_565:
				return System.Drawing.Imaging.PixelFormat.Format16bppRgb565;
			case ColorFormat.YUYV_4X8:
				return System.Drawing.Imaging.PixelFormat.Format16bppGrayScale;
			case ColorFormat.GRAY_8:
			case ColorFormat.BAYER_GBRG_8:
			case ColorFormat.BAYER_BGGR_8:
			case ColorFormat.BAYER_RGGB_8:
			case ColorFormat.BAYER_GRBG_8:
				return System.Drawing.Imaging.PixelFormat.Format8bppIndexed;
			case ColorFormat.GRAY_10:
			case ColorFormat.BAYER_GBRG_10:
			case ColorFormat.BAYER_BGGR_10:
			case ColorFormat.BAYER_RGGB_10:
			case ColorFormat.BAYER_GRBG_10:
			case ColorFormat.GRAY_16:
			case ColorFormat.BAYER_GBRG_16:
			case ColorFormat.BAYER_BGGR_16:
			case ColorFormat.BAYER_RGGB_16:
			case ColorFormat.BAYER_GRBG_16:
				return System.Drawing.Imaging.PixelFormat.Format16bppGrayScale;
			case ColorFormat.BGR_3X16:
				return System.Drawing.Imaging.PixelFormat.Format48bppRgb;
			}
			return System.Drawing.Imaging.PixelFormat.Undefined;
		}

		/// <summary>
		/// Toggles the DalnoVanUsbCam.All.ImageModifier.MODIFIER_FLIPPED_H flag so the
		/// image is flipped horizontally.
		/// </summary>
		/// <remarks>
		/// <p>
		/// The ImageFormat allows the calls to ImageFormat.FlipHorizontal() / FlipVertical()
		/// to alter the state of the DalnoVanUsbCam.All.ImageModifier.MODIFIER_FLIPPED_H and
		/// DalnoVanUsbCam.All.ImageModifier.MODIFIER_FLIPPED_V flags each time they are called.
		/// </p>
		/// </remarks>
		public unsafe void FlipHorizontal()
		{
			mp_format.Pointer()->m_image_modifier ^= (Int32)ImageModifier.HORIZONTAL_MIRRORED;
			mp_description = String.Empty;
		}

		/// <summary>
		/// Toggles the DalnoVanUsbCam.All.ImageModifier.MODIFIER_FLIPPED_V flag so
		/// the image is switched top by bottom.
		/// </summary>
		public unsafe void FlipVertical()
		{
			mp_format.Pointer()->m_image_modifier ^= (Int32)ImageModifier.VERTICAL_MIRRORED;
			mp_description = String.Empty;
		}

		/// <summary>Creates a copy of this ImageFormat.</summary>
		public unsafe Object Clone()
		{
			return new ImageFormat(mp_format.Pointer(), mp_description);
		}

		/// <summary>Gets a hash code for this ImageFormat.</summary>
		public sealed override unsafe int GetHashCode()
		{
			_DalnoVanImageFormat* format = mp_format.Pointer();
			// The four fields are summed, so equal formats give equal hashes. Different formats
			// can collide, for example 640x480 and 480x640 with the same other fields.
			return format->m_image_modifier + format->m_color_format + format->m_height + format->m_width;
		}

		/// <summary>
		/// Compares to another ImageFormat object for equality.
		/// </summary>
		/// <remarks>
		/// Two ImageFormat instances are equal if they have identical sizes, color formats
		/// and image flip state.
		/// </remarks>
		/// <returns></returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public sealed override bool Equals(Object obj)
		{
			if (obj == null)
			{
				return false;
			}
			// The exact runtime type is compared, which rules out derived types. Comparison of
			// field values is left to the == operator.
			if (obj.GetType() != typeof(ImageFormat))
			{
				return false;
			}
			return (this == (ImageFormat)obj);
		}

		private void updateDescription()
		{
			mp_description = String.Empty;
		}
	}//class ImageFormat

}//namespace FendaFen
