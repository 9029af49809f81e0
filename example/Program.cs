/*
 * Prints every camera key, then opens the first camera, starts it and, per requested frame,
 * soft-triggers, locks the next image, sums its first row's bytes and unlocks it, before stopping
 * and closing; it returns 1 when no camera is found or the library throws its own Exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendaFen.Example
{
	/// <summary>
	/// Lists the connected cameras, opens the first one and grabs N soft-triggered frames (first
	/// argument, default 3).
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			// Parsed outside the try, so a non-numeric argument ends Main with a FormatException
			// instead of the error line below.
			int frames = args.Length > 0 ? int.Parse(args[0]) : 3;
			try
			{
				DalnoVanUsbCam.UpdateDeviceKeyList();
				List<DeviceKey> keys = DalnoVanUsbCam.DeviceKeyList;
				Console.WriteLine("{0} device(s)", keys.Count);
				foreach (DeviceKey key in keys)
				{
					Console.WriteLine("  vendor {0}, product {1}, serial {2}", key.VendorId, key.ProductId, key.Serial);
				}
				if (keys.Count == 0)
				{
					return 1;
				}
				Device device = DalnoVanUsbCam.OpenDevice(keys[0]);
				device.Start();
				for (int i = 0; i < frames; i++)
				{
					device.SoftTrigger();
					Image image = device.LockNextImage();
					long sum = 0;
					// Pitch is the byte length of one row, so this loop reads exactly the first
					// row.
					for (int x = 0; x < image.Pitch; x++)
					{
						sum += Marshal.ReadByte(image.Buffer, x);
					}
					Console.WriteLine("frame {0}: {1}, first row sum {2}", image.FrameCounter, image.ImageFormat, sum);
					device.UnlockNextImage(image);
				}
				device.Stop();
				device.Close();
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("{0} ({1})", e.Description, e.Number);
				return 1;
			}
		}
	}
}
