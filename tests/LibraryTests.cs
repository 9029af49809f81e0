/*
 * Covers the library-wide calls and the value types: logging to a file and its timer, the device
 * key list and activation, opening a camera one at a time, image allocation and wrapping, and
 * ImageFormat equality, copying, flipping and conversion. Most device tests first set the serials
 * on the bus with Bus.Set and then check what the library reports.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Size = System.Drawing.Size;

namespace FendaFen.Tests
{
	public class LoggingTests
	{
		/// <summary>
		/// Returns the leading number of every log line that ends with the call and " = 1", the
		/// success result; the logging test reads these numbers as milliseconds.
		/// </summary>
		static long[] Times(string path, string call)
		{
			return File.ReadAllLines(path).Where(l => l.EndsWith(" " + call + " = 1")).Select(l => long.Parse(l.Split(' ')[0])).ToArray();
		}

		[Fact]
		public void LogFileGetsLaterCallsAndItsTimesRestartAfterRestartTimer()
		{
			string path = Path.GetTempFileName();
			// Logging is switched on and then redirected to the temp file, which GetTempFileName
			// has already created empty, so the file holds exactly the two updates made after
			// this.
			DalnoVanUsbCam.EnableLogging();
			DalnoVanUsbCam.EnableLoggingEx(path);
			DalnoVanUsbCam.RestartTimer();
			// 60 ms pass without calls, so the first logged time is expected to be at least 60.
			Thread.Sleep(60);
			DalnoVanUsbCam.UpdateDeviceKeyList();
			// Restarting the timer again makes the second update's time smaller than the first's.
			DalnoVanUsbCam.RestartTimer();
			DalnoVanUsbCam.UpdateDeviceKeyList();
			long[] times = Times(path, "DalnoVanUsbCamUpdateDeviceKeyList()");
			Assert.Equal(2, times.Length);
			Assert.True(times[0] >= 60, "first call at " + times[0] + " ms");
			Assert.True(times[1] < times[0], "after RestartTimer at " + times[1] + " ms");
		}

		[Fact]
		public void UnopenableLogPathThrowsTheDriversTextAsGenericError()
		{
			var e = Assert.Throws<Exception>(() => DalnoVanUsbCam.EnableLoggingEx("/nonexistent-dir/log.txt"));
			// The description quotes the failing native call with its argument; no trigger flag is
			// involved, hence E_GENERIC.
			Assert.Contains("DalnoVanUsbCamEnableLoggingEx(\"/nonexistent-dir/log.txt\")", e.Description);
			Assert.Equal(ErrorNumber.E_GENERIC, e.Number);
		}

		[Fact]
		public void ObsoleteBayerHQSetterReachesTheDriver()
		{
			string path = Path.GetTempFileName();
			DalnoVanUsbCam.EnableLoggingEx(path);
			// true and false reach the driver as 1 and 0, and each is expected exactly once in the
			// log.
			DalnoVanUsbCam.BayerHQ = true;
			DalnoVanUsbCam.BayerHQ = false;
			Assert.Single(Times(path, "DalnoVanUsbCamSetBayerHQ(1)"));
			Assert.Single(Times(path, "DalnoVanUsbCamSetBayerHQ(0)"));
		}
	}

	public class DeviceListTests
	{
		[Fact]
		public void KeyListFollowsTheBus()
		{
			// No UpdateDeviceKeyList call comes before this read, yet the keys are expected to
			// list 201 and 202 in that order.
			Bus.Set(201, 202);
			var keys = DalnoVanUsbCam.DeviceKeyList;
			Assert.Equal(new[] { 201, 202 }, keys.Select(k => k.Serial));
			// Vendor and product are joined into one string so a single assertion checks the pair.
			Assert.All(keys, k => Assert.Equal(Bus.Vendor + ":" + Bus.Product, k.VendorId + ":" + k.ProductId));
			Bus.Set(202);
			Assert.Equal(new[] { 202 }, Bus.Serials());
		}

		[Fact]
		public void ActivationDecidesWhatTheKeyListHoldsAndWhatOpens()
		{
			Bus.Set(211, 212);
			DalnoVanUsbCam.DeactivateDevice(Bus.Vendor, Bus.Product, 212);
			// After the update the deactivated 212 is gone from the list and cannot be opened.
			DalnoVanUsbCam.UpdateDeviceKeyList();
			Assert.Equal(new[] { 211 }, Bus.Serials());
			Assert.Throws<Exception>(() => DalnoVanUsbCam.OpenDevice(Bus.Key(212)));
			DalnoVanUsbCam.ActivateDevice(Bus.Vendor, Bus.Product, 212);
			DalnoVanUsbCam.DeactivateDevice(Bus.Vendor, Bus.Product, 211);
			DalnoVanUsbCam.UpdateDeviceKeyList();
			Assert.Equal(new[] { 212 }, Bus.Serials());
			// ActivateAllDevices brings back 211, which was deactivated above.
			DalnoVanUsbCam.ActivateAllDevices();
			DalnoVanUsbCam.UpdateDeviceKeyList();
			Assert.Equal(new[] { 211, 212 }, Bus.Serials());
		}

		[Fact]
		public void NamingACameraNotOnTheBusFails()
		{
			Bus.Set(221);
			// Only serials on the bus can be activated or deactivated, and the description names
			// the full key.
			var e = Assert.Throws<Exception>(() => DalnoVanUsbCam.ActivateDevice(Bus.Vendor, Bus.Product, 222));
			Assert.Contains("1234:5678:222", e.Description);
			Assert.Equal(ErrorNumber.E_GENERIC, e.Number);
			Assert.Throws<Exception>(() => DalnoVanUsbCam.DeactivateDevice(Bus.Vendor, Bus.Product, 222));
		}

		[Fact]
		public void ACameraOpensOnceUntilClosedOrDisposed()
		{
			DeviceKey key = Bus.Key(231);
			Device device = Bus.Open(231);
			// A second open of a camera that is already open fails with a busy description.
			var e = Assert.Throws<Exception>(() => DalnoVanUsbCam.OpenDevice(key));
			Assert.Contains("busy", e.Description);
			device.Close();
			// After Close every call, Close included, throws ObjectDisposedException rather than
			// the library's Exception.
			Assert.Throws<ObjectDisposedException>(() => device.Start());
			Assert.Throws<ObjectDisposedException>(() => device.Close());
			// Close, the end of a using block and a direct Dispose each free the camera for the
			// next open.
			using (DalnoVanUsbCam.OpenDevice(key))
			{
			}
			DalnoVanUsbCam.OpenDevice(key).Dispose();
		}
	}

	public class ImageTests
	{
		[Fact]
		public void NewImageAllocatesPitchOfWidthTimesBytesPerPixel()
		{
			var format = new ImageFormat(new Size(10, 4), ColorFormat.BGR_3X8, ImageModifier.STANDARD);
			using (Image image = DalnoVanUsbCam.NewImage(format))
			{
				// 10 pixels times 3 bytes for BGR_3X8 = 30.
				Assert.Equal(30, image.Pitch);
				Assert.NotEqual(IntPtr.Zero, image.Buffer);
				Assert.Equal(format, image.ImageFormat);
			}
		}

		[Fact]
		public void SetImageWrapsTheCallersBufferAndRefusesATooSmallPitch()
		{
			var format = new ImageFormat(new Size(10, 4), ColorFormat.GRAY_16, ImageModifier.STANDARD);
			// 4 rows at a 32-byte pitch; the test owns this memory and frees it only after the
			// image that wraps it has been disposed.
			IntPtr buffer = Marshal.AllocHGlobal(32 * 4);
			try
			{
				using (Image image = DalnoVanUsbCam.SetImage(format, buffer, 32))
				{
					Assert.Equal(buffer, image.Buffer);
					Assert.Equal(32, image.Pitch);
				}
				// Width 10 in GRAY_16 needs 20 bytes per row, so 19 is refused while 32 was
				// accepted with padding.
				var e = Assert.Throws<Exception>(() => DalnoVanUsbCam.SetImage(format, buffer, 19));
				Assert.Contains("pitch 19", e.Description);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
	}

	public class ImageFormatTests
	{
		static ImageFormat Vga()
		{
			return new ImageFormat(new Size(640, 480), ColorFormat.GRAY_8, ImageModifier.STANDARD);
		}

		[Fact]
		public void FormatsAreEqualWhenAllFourFieldsMatch()
		{
			ImageFormat vga = Vga();
			Assert.True(vga == Vga());
			Assert.False(vga != Vga());
			Assert.True(vga.Equals(Vga()));
			// Equal formats are expected to share a hash code.
			Assert.Equal(vga.GetHashCode(), Vga().GetHashCode());
			// Each copy differs from Vga in exactly one of width, height, color format and
			// modifier.
			ImageFormat[] others = { Vga(), Vga(), Vga(), Vga() };
			others[0].Size = new Size(641, 480);
			others[1].Size = new Size(640, 481);
			others[2].ColorFormat = ColorFormat.GRAY_10;
			others[3].ImageModifier = ImageModifier.VERTICAL_MIRRORED;
			Assert.All(others, other => Assert.True(vga != other && !vga.Equals(other)));
			// == and != accept null on either side, and Equals is false for null and for other
			// types.
			Assert.False(vga == null || null == vga || vga.Equals(null) || vga.Equals("640x480"));
			Assert.True((ImageFormat)null == null);
		}

		[Fact]
		public void CloneIsAnEqualIndependentCopy()
		{
			ImageFormat vga = Vga();
			var clone = (ImageFormat)vga.Clone();
			Assert.True(clone == vga);
			// Flipping the clone leaves the original untouched, so the two share no state.
			clone.FlipVertical();
			Assert.Equal(ImageModifier.STANDARD, vga.ImageModifier);
		}

		[Fact]
		public void FlipsToggleTheMirrorFlags()
		{
			ImageFormat format = Vga();
			// Each flip toggles only its own flag: H, then H|V, then V.
			format.FlipHorizontal();
			Assert.Equal(ImageModifier.HORIZONTAL_MIRRORED, format.ImageModifier);
			format.FlipVertical();
			Assert.Equal(ImageModifier.HORIZONTAL_MIRRORED | ImageModifier.VERTICAL_MIRRORED, format.ImageModifier);
			format.FlipHorizontal();
			Assert.Equal(ImageModifier.VERTICAL_MIRRORED, format.ImageModifier);
		}

		[Fact]
		public void ToStringAndToPixelFormatFollowTheColorFormat()
		{
			Assert.Equal("640x480 (GRAY_8)", Vga().ToString());
			Assert.Equal(PixelFormat.Format8bppIndexed, Vga().ToPixelFormat());
			var format = Vga();
			format.ColorFormat = ColorFormat.BGR_3X16;
			Assert.Equal(PixelFormat.Format48bppRgb, format.ToPixelFormat());
			format.ColorFormat = ColorFormat.BAYER_GRBG_16;
			// A 16-bit Bayer format is expected to map to 16-bit grayscale.
			Assert.Equal(PixelFormat.Format16bppGrayScale, format.ToPixelFormat());
			// The value 20 forced into ColorFormat is expected to map to Undefined.
			format.ColorFormat = (ColorFormat)20;
			Assert.Equal(PixelFormat.Undefined, format.ToPixelFormat());
		}

		[Fact]
		public void NegativeSizesAreRefused()
		{
			Assert.Throws<Exception>(() => new ImageFormat(new Size(-1, 480), ColorFormat.GRAY_8, ImageModifier.STANDARD));
			ImageFormat format = Vga();
			// The rejected setter throws E_GENERIC and keeps the previous size.
			var e = Assert.Throws<Exception>(() => format.Size = new Size(640, -1));
			Assert.Equal(ErrorNumber.E_GENERIC, e.Number);
			Assert.Equal(new Size(640, 480), format.Size);
		}
	}
}
