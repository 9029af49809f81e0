using System;

namespace FendaFen
{
	/// <summary>
	/// An image: made by DalnoVanUsbCam.NewImage or SetImage, or locked from a Device.
	/// </summary>
	public sealed unsafe class Image : IDisposable
	{
		internal _DalnoVanImage* mp_image;

		/// <summary>
		/// The Device that locked this image; null for an image made by NewImage or SetImage.
		/// </summary>
		internal Device mp_owner;

		internal Image(ImageFormat format)
		{
			_DalnoVanImage* image;
			if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamNewImage(&image, *format.mp_format.Pointer()))
			{
				throw new Exception(NativeMethods.LastErrorMessage(), NativeMethods.LastErrorNumber());
			}
			mp_image = image;
		}

		internal Image(ImageFormat format, IntPtr buffer, int pitch)
		{
			_DalnoVanImage* image;
			if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamSetImage(&image, *format.mp_format.Pointer(), buffer, pitch))
			{
				throw new Exception(NativeMethods.LastErrorMessage(), NativeMethods.LastErrorNumber());
			}
			mp_image = image;
		}

		internal Image(_DalnoVanImage* fcp_image, Device fp_owner)
		{
			mp_image = fcp_image;
			mp_owner = fp_owner;
		}

		public ImageFormat ImageFormat
		{
			get { return new ImageFormat(&mp_image->m_image_format, String.Empty); }
		}

		public IntPtr Buffer
		{
			get { return mp_image->mp_buffer; }
		}

		public int Pitch
		{
			get { return mp_image->m_pitch; }
		}

		public UInt32 FrameCounter
		{
			get { return mp_image->m_frame_counter; }
		}

		/// <summary>
		/// Frees the native image, or unlocks it on the device that locked it.
		/// </summary>
		public void Dispose()
		{
			_DalnoVanImage* image = mp_image;
			if (image == null)
			{
				return;
			}
			if (mp_owner != null)
			{
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamUnlockNextImage(mp_owner.m_device, &image))
				{
					throw new Exception(NativeMethods.LastErrorMessage(), NativeMethods.LastErrorNumber());
				}
			}
			else
			{
				NativeMethods.DalnoVanUsbCamFreeImage(image);
			}
			mp_image = null;
		}
	}//class Image
}//namespace FendaFen
