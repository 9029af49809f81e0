using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace FendaFen.Tests
{
	/// <summary>
	/// Sets the stand-in's simulated bus (DALNOVANUSBCAM_DEVICES) and opens its cameras. The
	/// stand-in keeps its state for the whole run, so each test uses serials of its own.
	/// </summary>
	static class Bus
	{
		public const int Vendor = 1234, Product = 5678;

		public static void Set(params int[] serials)
		{
			Environment.SetEnvironmentVariable("DALNOVANUSBCAM_DEVICES", string.Join(",", serials.Select(s => Vendor + ":" + Product + ":" + s)));
			DalnoVanUsbCam.UpdateDeviceKeyList();
		}

		public static int[] Serials()
		{
			return DalnoVanUsbCam.DeviceKeyList.Select(k => k.Serial).ToArray();
		}

		public static DeviceKey Key(int serial)
		{
			return new DeviceKey(Vendor, Product, serial);
		}

		public static Device Open(int serial)
		{
			Set(serial);
			return DalnoVanUsbCam.OpenDevice(Key(serial));
		}

		public static Image Grab(Device device)
		{
			device.SoftTrigger();
			return device.LockNextImage();
		}

		/// <summary>The stand-in's entry for hardware events: calls the open camera's device callback.</summary>
		[DllImport("DalnoVanUsbCam")]
		public static extern byte DalnoVanUsbCamStubRaiseDeviceCallback(uint serial, int type, int param);
	}
}
