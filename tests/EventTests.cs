/*
 * Checks the library's events: the static DeviceChange event as the bus changes, and the
 * per-device events raised through the stub's device callback. It also checks what happens to an
 * exception thrown from a handler, and to callbacks after Close.
 */
using System;
using System.Collections.Generic;
using Xunit;
using Size = System.Drawing.Size;

namespace FendaFen.Tests
{
	public class EventTests
	{
		[Fact]
		public void DeviceChangeSeesArrivalAndRemovalBetweenUpdates()
		{
			// The bus already holds 401 before subscribing, so only the two later changes are
			// counted.
			Bus.Set(401);
			var seen = new List<DeviceChangeType>();
			DalnoVanUsbCam.DeviceChangeEventHandler handler = (sender, e) => seen.Add(e.DeviceChangeType);
			DalnoVanUsbCam.DeviceChange += handler;
			try
			{
				Bus.Set(401, 402);
				Bus.Set(402);
			}
			finally
			{
				// DeviceChange is static, so the handler is removed in finally to keep it from
				// collecting events from other tests.
				DalnoVanUsbCam.DeviceChange -= handler;
			}
			// Made after unsubscribing, so it must not appear in seen.
			Bus.Set(401);
			Assert.Equal(new[] { DeviceChangeType.ARRIVAL, DeviceChangeType.REMOVECOMPLETE }, seen.ToArray());
		}

		[Fact]
		public void EachDeviceEventFiresWithItsData()
		{
			using (Device device = Bus.Open(411))
			{
				var seen = new List<string>();
				device.LutChanged += (sender, e) => seen.Add("lut " + e.SensorPort);
				device.SourceFormatChanged += (sender, e) => seen.Add("source format");
				device.PropertyValueChanged += (sender, e) => seen.Add("value " + e.PropId);
				device.PropertyListChanged += (sender, e) => seen.Add("property list");
				device.SourceFormatListChanged += (sender, e) => seen.Add("source format list");
				device.TargetFormatListChanged += (sender, e) => seen.Add(sender == device ? "target format list" : "other sender");
				device.PropertyInfoChanged += (sender, e) => seen.Add("info " + e.PropId);
				device.PropertyAttribsChanged += (sender, e) => seen.Add("attribs " + e.PropId);
				// Callback types 1 to 8 map in order onto the eight events subscribed above, and
				// each raise reports 1 while the device is open.
				for (int type = 1; type <= 8; type++)
				{
					Assert.Equal(1, Bus.DalnoVanUsbCamStubRaiseDeviceCallback(411, type, (int)PropId.CAM_GAIN_RED_I));
				}
				Assert.Equal(new[] { "lut 4128", "source format", "value CAM_GAIN_RED_I", "property list", "source format list", "target format list", "info CAM_GAIN_RED_I", "attribs CAM_GAIN_RED_I" }, seen);
			}
		}

		[Fact]
		public void SourceFormatChangedFiresWhenTheSourceFormatChanges()
		{
			using (Device device = Bus.Open(421))
			{
				int changes = 0;
				device.SourceFormatChanged += (sender, e) => changes++;
				device.SourceFormat = new ImageFormat(new Size(320, 240), ColorFormat.GRAY_8, ImageModifier.STANDARD);
				Assert.Equal(1, changes);
			}
		}

		[Fact]
		public void AHandlerExceptionComesBackOnceFromTheNextDeviceCall()
		{
			using (Device device = Bus.Open(431))
			{
				var thrown = new InvalidOperationException("handler failed");
				device.LutChanged += (sender, e) => { throw thrown; };
				Assert.Equal(1, Bus.DalnoVanUsbCamStubRaiseDeviceCallback(431, 1, 0));
				// The handler's exception is stored and then thrown, wrapped, from the next call
				// on the device.
				var e1 = Assert.Throws<Exception>(() => device.Start());
				Assert.Equal("An event handler raised an exception: handler failed", e1.Description);
				Assert.Same(thrown, e1.InnerException);
				// Stop succeeding shows that the stored exception came back only once and that
				// Start still started the camera, since Stop on a stopped camera throws.
				device.Stop();
			}
		}

		[Fact]
		public void AfterCloseNoCallbackReachesTheDevice()
		{
			Device device = Bus.Open(441);
			int raised = 0;
			device.LutChanged += (sender, e) => raised++;
			device.Close();
			// After Close the raise reports 0 and the handler never runs.
			Assert.Equal(0, Bus.DalnoVanUsbCamStubRaiseDeviceCallback(441, 1, 0));
			Assert.Equal(0, raised);
		}
	}
}
