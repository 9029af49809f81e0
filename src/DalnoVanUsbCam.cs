using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace FendaFen
{
	/// <summary>
	/// Error codes thrown as FendaFen.Exception.Number. Can be thrown by any method call.
	/// </summary>
	public enum ErrorNumber
	{
		/// <summary>
		/// The unchecked cast is needed because 0x80040002 is larger than int.MaxValue. The member
		/// keeps the same 32-bit pattern as a negative int.
		/// </summary>
		E_TRIGGER_STALL = unchecked((int)0x80040002),

		E_TRIGGER_TIMEOUT = unchecked((int)0x80040001),

		/// <summary>
		/// There was an unspecified error. Please read the NET exception message.
		/// </summary>
		E_GENERIC = unchecked((int)0x80004005)
	}

	#region callback delegates
	/// <summary>
	/// private class for callback delegate definitions and implementations
	/// </summary>
	internal class DalnoVanUsbCamDelegates
	{
		/// <summary>
		/// Static Callback member
		/// </summary>
		public static DalnoVanUsbCam.DeviceChangeEventHandler mp_DeviceChange;

		/// <summary>
		/// Native static callback: callback type and parameter block.
		/// </summary>
		internal unsafe delegate void StaticCallback(int f_type, void* fcp_callback_params);

		/// <summary>
		/// Native device callback: callback type, the device's NoGcDeviceHandle and parameter block.
		/// </summary>
		internal unsafe delegate void DeviceCallback(int f_type, void* fcp_user_data, void* fcp_callback_params);

		/// <summary>
		/// The registered delegates, kept alive here while the native library holds them.
		/// </summary>
		internal static StaticCallback mp_static_callback;
		internal static unsafe readonly DeviceCallback mp_device_callback = RaiseDeviceEvent;

		/// <summary>
		/// Finds the Device from its weak GCHandle; a Device already collected gets no event.
		/// </summary>
		private static unsafe void RaiseDeviceEvent(int f_type, void* fcp_user_data, void* fcp_callback_params)
		{
			Device device = GCHandle.FromIntPtr(((NoGcDeviceHandle*)fcp_user_data)->m_handle).Target as Device;
			if (device != null)
			{
				device.RaiseEvent((_DalnoVanDeviceCallbackType)f_type, fcp_callback_params);
			} /* endif */
		}
	}
	#endregion callback delegates

	/// <summary>
	/// Defines the kind of device change.
	/// </summary>
	public enum DeviceChangeType
	{
		/// <summary>
		/// These numbers must match what the native callback writes, because RaiseEvent casts that
		/// int directly to this enum.
		/// </summary>
		BUSY         = 3,
		REMOVECOMPLETE = 2,
		ARRIVAL      = 1,
	} /* enum DeviceChangeType */;

	/// <summary>
	/// Properties of a given USB video acquisition device.
	/// </summary>
	public struct PropAttribs
	{
		public object Default;
		public object Min;
		public object Max;
		public object Step;
	} /* struct PropAttribs */;

	/// <summary>
	/// The %DalnoVanUsbCam class provides static methods describing all
	/// video acquisition devices connected to the system
	/// </summary>
	public sealed class DalnoVanUsbCam : _obsolete_DalnoVanUsbCam
	{
		/// <summary>Event args for the DeviceChange static event</summary>
		public class DeviceChangeEventArgs : System.EventArgs
		{
			private DeviceChangeType m_type;

			public DeviceChangeEventArgs(DeviceChangeType type)
			{
				m_type = type;
			}
			public DeviceChangeType DeviceChangeType
			{
				get
				{
					return m_type;
				}
			}
		} /* class DeviceChangeEventArgs */;

		/// <summary>
		/// Static Delegate Callback declarator.
		/// </summary>
		public delegate void DeviceChangeEventHandler(object sender, DeviceChangeEventArgs e);

		/// <summary>
		/// Raised on the thread that calls UpdateDeviceKeyList, for each device that has come into
		/// or left the device key list.
		/// </summary>
		public static event DeviceChangeEventHandler DeviceChange
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				unsafe
				{
					if (DalnoVanUsbCamDelegates.mp_static_callback == null)
					{
						DalnoVanUsbCamDelegates.StaticCallback callback = RaiseEvent;
						if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamRegisterStaticCallback(callback))
						{
							throw (new Exception(NativeMethods.LastErrorMessage(), NativeMethods.LastErrorNumber()));
						} /* endif */
						DalnoVanUsbCamDelegates.mp_static_callback = callback;
					} /* endif */
				} /* end unsafe */
				DalnoVanUsbCamDelegates.mp_DeviceChange = (DeviceChangeEventHandler)Delegate.Combine(DalnoVanUsbCamDelegates.mp_DeviceChange, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				DalnoVanUsbCamDelegates.mp_DeviceChange = (DeviceChangeEventHandler)Delegate.Remove(DalnoVanUsbCamDelegates.mp_DeviceChange, value);
			}
		} /* DeviceChange */

		/// <summary>
		/// This type only exposes static members, so it is never instantiated.
		/// </summary>
		private DalnoVanUsbCam()
		{
		}

		/// <summary>
		/// Start logging.
		/// </summary>
		public static void EnableLogging()
		{
			unsafe
			{
				// The driver returns 1 on success, and any other value counts as failure.
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamEnableLogging())
				{
					int varErrNo = (int) ErrorNumber.E_GENERIC;
					// The stall check runs after the timeout check, so if both flags are set,
					// E_TRIGGER_STALL wins. If neither is set, the code stays E_GENERIC.
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerTimeout())
						varErrNo = (int) ErrorNumber.E_TRIGGER_TIMEOUT;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerStall())
						varErrNo = (int) ErrorNumber.E_TRIGGER_STALL;
					// The native last-error message is read as an ANSI string before the exception
					// is built.
					throw (new Exception(Marshal.PtrToStringAnsi(new IntPtr(NativeMethods.DalnoVanUsbCamGetLastError())), varErrNo));
				} /* endif */
			} /* end unsafe */
		} /* EnableLogging */

		/// <summary>
		/// Start logging.
		/// </summary>
		/// <param name="logFileName">Name of file to which to write all logging data.</param>
		public static void EnableLoggingEx(string logFileName)
		{
			unsafe
			{
				sbyte* fcp_logFileName;
				// This copies the name into unmanaged ANSI memory. The finally block frees it on
				// both the success path and the throw path.
				fcp_logFileName = (sbyte*) Marshal.StringToHGlobalAnsi(logFileName).ToPointer();
				try
				{
					if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamEnableLoggingEx(fcp_logFileName))
					{
						throw (new Exception(NativeMethods.LastErrorMessage(), NativeMethods.LastErrorNumber()));
					} /* endif */
				}
				finally
				{
					Marshal.FreeHGlobal(new IntPtr(fcp_logFileName));
				}
			} /* end unsafe */
		} /* EnableLoggingEx */

		/// <summary>
		/// Update the device key list.
		/// </summary>
		public static void UpdateDeviceKeyList()
		{
			unsafe
			{
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamUpdateDeviceKeyList())
				{
					int varErrNo = (int) ErrorNumber.E_GENERIC;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerTimeout())
						varErrNo = (int) ErrorNumber.E_TRIGGER_TIMEOUT;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerStall())
						varErrNo = (int) ErrorNumber.E_TRIGGER_STALL;
					throw (new Exception(Marshal.PtrToStringAnsi(new IntPtr(NativeMethods.DalnoVanUsbCamGetLastError())), varErrNo));
				} /* endif */
			} /* end unsafe */
		} /* UpdateDeviceKeyList */

		/// <summary>
		/// The keys of the connected and active devices, as the last UpdateDeviceKeyList found them.
		/// </summary>
		public static List<DeviceKey> DeviceKeyList
		{
			get
			{
				unsafe
				{
					UInt32 size;
					if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamGetDeviceKeyListSize(&size))
					{
						throw (new Exception(NativeMethods.LastErrorMessage(), NativeMethods.LastErrorNumber()));
					} /* endif */
					List<DeviceKey> keys = new List<DeviceKey>();
					for (UInt32 i = 0; i < size; i++)
					{
						UInt16 vendorId, productId;
						UInt32 serial;
						if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamGetDeviceKeyListEntry(i, &vendorId, &productId, &serial))
						{
							throw (new Exception(NativeMethods.LastErrorMessage(), NativeMethods.LastErrorNumber()));
						} /* endif */
						keys.Add(new DeviceKey(vendorId, productId, unchecked((int)serial)));
					} /* end for */
					return keys;
				} /* end unsafe */
			}
		} /* DeviceKeyList */

		/// <summary>
		/// Open the device of a key from DeviceKeyList.
		/// </summary>
		/// <returns>The open device; Close or Dispose closes it.</returns>
		public static Device OpenDevice(DeviceKey key)
		{
			unsafe
			{
				DalnoVanUsbCamDeviceInternal* fcp_device;
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamOpenDevice((ushort)key.VendorId, (ushort)key.ProductId, unchecked((uint)key.Serial), &fcp_device))
				{
					throw (new Exception(NativeMethods.LastErrorMessage(), NativeMethods.LastErrorNumber()));
				} /* endif */
				return new Device(fcp_device);
			} /* end unsafe */
		} /* OpenDevice */

		/// <summary>
		/// Restart the timer.
		/// </summary>
		public static void RestartTimer()
		{
			unsafe
			{
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamRestartTimer())
				{
					int varErrNo = (int) ErrorNumber.E_GENERIC;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerTimeout())
						varErrNo = (int) ErrorNumber.E_TRIGGER_TIMEOUT;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerStall())
						varErrNo = (int) ErrorNumber.E_TRIGGER_STALL;
					throw (new Exception(Marshal.PtrToStringAnsi(new IntPtr(NativeMethods.DalnoVanUsbCamGetLastError())), varErrNo));
				} /* endif */
			} /* end unsafe */
		} /* RestartTimer */

		/// <summary>
		/// Create a new image.
		/// </summary>
		/// <returns>An uninitialized image</returns>
		public static Image NewImage(ImageFormat format)
		{
			return new Image(format);
		} /* NewImage */

		/// <summary>
		/// Set a new image.
		/// </summary>
		/// <returns>An initialized image</returns>
		public static Image SetImage(ImageFormat format, IntPtr buffer, int pitch)
		{
			return new Image(format, buffer, pitch);
		} /* SetImage */

		/// <summary>
		/// Activates one single device
		/// </summary>
		/// <param name='vendorId'>USB vendor id encoded as integer having values [0 .. 65535]</param>
		/// <param name='productId'>USB product id encoded as integer having values [0 .. 65535]</param>
		/// <param name='serial'>serial number encoded as integer having values [0 .. 2147483647]</param>
		public static void ActivateDevice(int vendorId, int productId, int serial)
		{
			unsafe
			{
				// A serial above int.MaxValue arrives as a negative int, and unchecked restores
				// its bits. For example, -1 becomes 4294967295. The vendor and product ids are
				// narrowed to 16 bits.
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamActivateDevice((ushort)vendorId, (ushort)productId, unchecked((uint)serial)))
				{
					int varErrNo = (int) ErrorNumber.E_GENERIC;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerTimeout())
						varErrNo = (int) ErrorNumber.E_TRIGGER_TIMEOUT;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerStall())
						varErrNo = (int) ErrorNumber.E_TRIGGER_STALL;
					throw (new Exception(Marshal.PtrToStringAnsi(new IntPtr(NativeMethods.DalnoVanUsbCamGetLastError())), varErrNo));
				} /* endif */
			} /* end unsafe */
		} /* ActivateDevice */

		/// <summary>
		/// Activates all devices.
		/// </summary>
		public static void ActivateAllDevices()
		{
			unsafe
			{
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamActivateAllDevices())
				{
					int varErrNo = (int) ErrorNumber.E_GENERIC;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerTimeout())
						varErrNo = (int) ErrorNumber.E_TRIGGER_TIMEOUT;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerStall())
						varErrNo = (int) ErrorNumber.E_TRIGGER_STALL;
					throw (new Exception(Marshal.PtrToStringAnsi(new IntPtr(NativeMethods.DalnoVanUsbCamGetLastError())), varErrNo));
				} /* endif */
			} /* end unsafe */
		} /* ActivateAllDevices */

		/// <summary>
		/// Deactivates one single device
		/// </summary>
		/// <param name='vendorId'>USB vendor id encoded as integer having values [0 .. 65535]</param>
		/// <param name='productId'>USB product id encoded as integer having values [0 .. 65535]</param>
		/// <param name='serial'>serial number encoded as integer having values [0 .. 2147483647]</param>
		public static void DeactivateDevice(int vendorId, int productId, int serial)
		{
			unsafe
			{
				if (_DalnoVanRetVal.True != NativeMethods.DalnoVanUsbCamDeactivateDevice((ushort)vendorId, (ushort)productId, unchecked((uint)serial)))
				{
					int varErrNo = (int) ErrorNumber.E_GENERIC;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerTimeout())
						varErrNo = (int) ErrorNumber.E_TRIGGER_TIMEOUT;
					if (0 != NativeMethods.DalnoVanUsbCamLastErrorWasTriggerStall())
						varErrNo = (int) ErrorNumber.E_TRIGGER_STALL;
					throw (new Exception(Marshal.PtrToStringAnsi(new IntPtr(NativeMethods.DalnoVanUsbCamGetLastError())), varErrNo));
				} /* endif */
			} /* end unsafe */
		} /* DeactivateDevice */

		/// <summary>Event handling function for the static event DeviceChange</summary>
		[System.Runtime.CompilerServices.SpecialName]
		static void raise_DeviceChange(object sender, DeviceChangeEventArgs e)
		{
			// With no subscribers the delegate is null, so the event is skipped.
			if (DalnoVanUsbCamDelegates.mp_DeviceChange != null)
			{
				DalnoVanUsbCamDelegates.mp_DeviceChange(sender, e);
			} /* endif validness */
		} /* raise_DeviceChange */

		/// <summary>
		/// The native side calls this. Every exception, including one thrown by a subscriber, is
		/// caught and dropped here so none propagates back into that native call. Only callback
		/// type 1 with a non-null parameter block is handled, and any other type is ignored.
		/// </summary>
		internal static unsafe void RaiseEvent(int f_type, void* fcp_callback_params)
		{
			try
			{
				if (f_type == 1 && fcp_callback_params != null)
				{
					// The first int of the parameter block is cast straight to DeviceChangeType.
					// The cast does not check the value, so an unlisted number reaches handlers
					// unchanged. The event is static, so the sender is the type object rather than
					// an instance.
					raise_DeviceChange(typeof(DalnoVanUsbCam), new DeviceChangeEventArgs((DeviceChangeType) (*((int*) fcp_callback_params))));
				} /* end if */
			}
			catch (System.Exception)
			{
			} /* end of exception handling of transparent wrapper */
		} /* RaiseEvent */
	} /* class DalnoVanUsbCam */
} /* namespace FendaFen */
