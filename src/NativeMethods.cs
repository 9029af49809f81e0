/*
 * Declares the flat native entry points the managed wrapper calls, and turns the native last-error
 * state into a message and an error number. Handles cross the boundary as raw pointers: devices as
 * DalnoVanUsbCamDeviceInternal* and images as _DalnoVanImage*. Results other than the status come
 * back through pointer or pointer-to-pointer parameters, which the caller must point at writable
 * storage. The two helpers at the end read the error state back after a failed call. The unsafe
 * modifier means the assembly must be compiled with unsafe code enabled.
 */
using System;
using System.Runtime.InteropServices;

namespace FendaFen
{
	/// <summary>
	/// The DllImport declarations of the native library DalnoVanUsbCam. Every call returns
	/// _DalnoVanRetVal, 1 on success; the reason of a failure is read with
	/// DalnoVanUsbCamGetLastError and the two DalnoVanUsbCamLastErrorWasTrigger* flags.
	/// </summary>
	internal unsafe class NativeMethods
	{
		/// <summary>
		/// A bare library name: DllImport probing adds the platform's usual prefix and file
		/// extension when it looks the library up.
		/// </summary>
		private const string DLL = "DalnoVanUsbCam";

		[DllImport(DLL)]
		internal static extern sbyte* DalnoVanUsbCamGetLastError();
		[DllImport(DLL)]
		internal static extern UInt32 DalnoVanUsbCamLastErrorWasTriggerTimeout();
		[DllImport(DLL)]
		internal static extern UInt32 DalnoVanUsbCamLastErrorWasTriggerStall();

		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamEnableLogging();
		/// <summary>
		/// The file name is a null-terminated 8-bit string, and its memory must stay fixed for the
		/// duration of the call.
		/// </summary>
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamEnableLoggingEx(sbyte* fcp_logFileName);
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamRestartTimer();

		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamUpdateDeviceKeyList();
		/// <summary>
		/// The count comes back through fp_size, because the return value is reserved for the
		/// _DalnoVanRetVal status.
		/// </summary>
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamGetDeviceKeyListSize(UInt32* fp_size);
		/// <summary>
		/// Fills the three out pointers for the entry at f_index; vendor, product and serial
		/// together form the key that OpenDevice and the activation calls take.
		/// </summary>
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamGetDeviceKeyListEntry(UInt32 f_index, UInt16* fp_vendorId, UInt16* fp_productId, UInt32* fp_serial);
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamActivateDevice(UInt16 f_vendorId, UInt16 f_productId, UInt32 f_serial);
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamActivateAllDevices();
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamDeactivateDevice(UInt16 f_vendorId, UInt16 f_productId, UInt32 f_serial);
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamSetBayerHQ(UInt32 f_bayerHQ);
		/// <summary>
		/// The delegate is marshalled to a native function pointer that does not keep it alive, so
		/// the caller must hold a reference for as long as the native side may call it.
		/// </summary>
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamRegisterStaticCallback(DalnoVanUsbCamDelegates.StaticCallback f_callback);

		/// <summary>
		/// On success *fpp_image receives the new image; the tests show its pitch is width times
		/// bytes per pixel.
		/// </summary>
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamNewImage(_DalnoVanImage** fpp_image, _DalnoVanImageFormat f_format);
		/// <summary>
		/// Wraps fp_buffer with the given pitch instead of allocating; the tests show a pitch
		/// shorter than one row is refused (width 10 at 2 bytes per pixel needs 20, so 19 fails).
		/// </summary>
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamSetImage(_DalnoVanImage** fpp_image, _DalnoVanImageFormat f_format, IntPtr fp_buffer, Int32 f_pitch);
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamFreeImage(_DalnoVanImage* fp_image);

		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamOpenDevice(UInt16 f_vendorId, UInt16 f_productId, UInt32 f_serial, DalnoVanUsbCamDeviceInternal** fpp_device);
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamCloseDevice(DalnoVanUsbCamDeviceInternal* fp_device);
		/// <summary>
		/// The same delegate-lifetime rule as for RegisterStaticCallback applies to f_callback.
		/// </summary>
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamRegisterDeviceCallback(DalnoVanUsbCamDeviceInternal* fp_device, DalnoVanUsbCamDelegates.DeviceCallback f_callback, NoGcDeviceHandle* fp_user_data);
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamUnregisterDeviceCallback(DalnoVanUsbCamDeviceInternal* fp_device);
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamStart(DalnoVanUsbCamDeviceInternal* fp_device);
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamStop(DalnoVanUsbCamDeviceInternal* fp_device);
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamSoftTrigger(DalnoVanUsbCamDeviceInternal* fp_device);
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamResetFrameCounter(DalnoVanUsbCamDeviceInternal* fp_device);
		/// <summary>
		/// Lock and Unlock share the pointer-to-pointer form; the tests show that unlocking an
		/// image on another device, or one that was never locked, fails.
		/// </summary>
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamLockNextImage(DalnoVanUsbCamDeviceInternal* fp_device, _DalnoVanImage** fpp_image);
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamUnlockNextImage(DalnoVanUsbCamDeviceInternal* fp_device, _DalnoVanImage** fpp_image);
		/// <summary>
		/// The tests show config 0 can be loaded but not saved or deleted, and that loading is
		/// refused while the device is started.
		/// </summary>
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamLoadConfig(DalnoVanUsbCamDeviceInternal* fp_device, UInt32 f_id);
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamSaveConfig(DalnoVanUsbCamDeviceInternal* fp_device, UInt32 f_id);
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamDeleteConfig(DalnoVanUsbCamDeviceInternal* fp_device, UInt32 f_id);
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamUpdateSourceFormatList(DalnoVanUsbCamDeviceInternal* fp_device);
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamSetSourceFormat(DalnoVanUsbCamDeviceInternal* fp_device, _DalnoVanImageFormat f_format);
		[DllImport(DLL)]
		internal static extern _DalnoVanRetVal DalnoVanUsbCamSetSourceFormatIndex(DalnoVanUsbCamDeviceInternal* fp_device, UInt32 f_index);

		/// <summary>
		/// The native last-error text.
		/// </summary>
		internal static string LastErrorMessage()
		{
			// Marshal.PtrToStringAnsi copies the bytes up to the terminator into a managed string,
			// and gives null for a null pointer.
			return Marshal.PtrToStringAnsi(new IntPtr(DalnoVanUsbCamGetLastError()));
		}

		/// <summary>
		/// E_GENERIC, or the trigger error the native flags report; stall wins over timeout.
		/// </summary>
		internal static int LastErrorNumber()
		{
			int varErrNo = (int) ErrorNumber.E_GENERIC;
			// Any non-zero flag counts as set. Example: timeout 1 and stall 1 give
			// E_TRIGGER_STALL, while both 0 leave E_GENERIC.
			if (0 != DalnoVanUsbCamLastErrorWasTriggerTimeout())
				varErrNo = (int) ErrorNumber.E_TRIGGER_TIMEOUT;
			if (0 != DalnoVanUsbCamLastErrorWasTriggerStall())
				varErrNo = (int) ErrorNumber.E_TRIGGER_STALL;
			return varErrNo;
		}
	}//class NativeMethods
}//namespace FendaFen
