/*
 * Drives frame acquisition against the test camera: soft triggering, locking and unlocking images,
 * frame counters, the obsolete source-format setters and saved configurations. In 8-bit frames the
 * byte at offset y * pitch + x holds (x + y + frame counter) & 0xff, so each assertion can compute
 * its expected value.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;
using Size = System.Drawing.Size;

namespace FendaFen.Tests
{
	public class GrabTests
	{
		static ImageFormat Format(int width, int height, ColorFormat color)
		{
			return new ImageFormat(new Size(width, height), color, ImageModifier.STANDARD);
		}

		[Fact]
		public void SoftTriggeredFramesComeWithRisingCountersAndThePattern()
		{
			using (Device device = Bus.Open(301))
			{
				device.Start();
				// Two triggers queue two frames, which are locked below in counter order 0 then 1.
				device.SoftTrigger();
				device.SoftTrigger();
				Image image = device.LockNextImage();
				Assert.Equal(0u, image.FrameCounter);
				Assert.Equal(Format(640, 480, ColorFormat.GRAY_8), image.ImageFormat);
				Assert.Equal(640, image.Pitch);
				Assert.Equal((byte)(5 + 7), Marshal.ReadByte(image.Buffer, 7 * 640 + 5));
				// 639 + 479 = 1118, and 1118 & 0xff = 94, so the last pixel shows the wrap-around.
				Assert.Equal((byte)((639 + 479) & 0xff), Marshal.ReadByte(image.Buffer, 479 * 640 + 639));
				device.UnlockNextImage(image);
				image = device.LockNextImage();
				Assert.Equal(1u, image.FrameCounter);
				Assert.Equal((byte)(5 + 7 + 1), Marshal.ReadByte(image.Buffer, 7 * 640 + 5));
				device.UnlockNextImage(image);
				device.Stop();
			}
		}

		[Fact]
		public void ResetFrameCounterStartsAgainAtZero()
		{
			using (Device device = Bus.Open(302))
			{
				device.Start();
				// One frame is taken and released so the counter has moved past 0 before the
				// reset.
				device.UnlockNextImage(Bus.Grab(device));
				device.ResetFrameCounter();
				Image image = Bus.Grab(device);
				Assert.Equal(0u, image.FrameCounter);
				device.UnlockNextImage(image);
			}
		}

		[Fact]
		public void FramesFollowTheObsoleteSourceFormatSetters()
		{
			using (Device device = Bus.Open(303))
			{
				device.SourceFormat = Format(8, 2, ColorFormat.GRAY_16);
				// The frame below is still 8x2 GRAY_16, so neither this index nor the list update
				// replaces the format set just above.
				device.SourceFormatIndex = 0;
				device.UpdateSourceFormatList();
				device.Start();
				Image image = Bus.Grab(device);
				Assert.Equal(Format(8, 2, ColorFormat.GRAY_16), image.ImageFormat);
				// 8 pixels at 2 bytes each; the 16-bit sample at x = 3, y = 1 is (3 + 1) << 8 =
				// 1024.
				Assert.Equal(16, image.Pitch);
				Assert.Equal((3 + 1) << 8, Marshal.ReadInt16(image.Buffer, 1 * 16 + 3 * 2));
				device.UnlockNextImage(image);
			}
		}

		[Fact]
		public void LockNextImageWithoutATriggerTimesOut()
		{
			using (Device device = Bus.Open(304))
			{
				device.Start();
				var e = Assert.Throws<Exception>(() => device.LockNextImage());
				// The number comes from the native trigger-timeout flag, read through
				// LastErrorNumber.
				Assert.Equal(ErrorNumber.E_TRIGGER_TIMEOUT, e.Number);
				Assert.Contains("trigger timeout", e.Description);
			}
		}

		[Fact]
		public void AStoppedCameraRefusesTriggerAndLock()
		{
			using (Device device = Bus.Open(305))
			{
				Assert.Throws<Exception>(() => device.SoftTrigger());
				Assert.Throws<Exception>(() => device.LockNextImage());
				var e = Assert.Throws<Exception>(() => device.Stop());
				// No trigger flag is set for this failure, so the number falls back to E_GENERIC.
				Assert.Equal(ErrorNumber.E_GENERIC, e.Number);
			}
		}

		[Fact]
		public void UnlockNextImageRefusesNullAndImagesOfOtherDevices()
		{
			Bus.Set(306, 307);
			using (Device first = DalnoVanUsbCam.OpenDevice(Bus.Key(306)))
			using (Device second = DalnoVanUsbCam.OpenDevice(Bus.Key(307)))
			{
				first.Start();
				Image image = Bus.Grab(first);
				Assert.Throws<Exception>(() => second.UnlockNextImage(image));
				Assert.Throws<Exception>(() => first.UnlockNextImage(null));
				// The refused attempts above leave the image locked, so its own device can still
				// unlock it here.
				first.UnlockNextImage(image);
				Assert.Throws<Exception>(() => first.UnlockNextImage(DalnoVanUsbCam.NewImage(Format(1, 1, ColorFormat.GRAY_8))));
			}
		}

		[Fact]
		public void ASavedConfigRoundTripsTheFormatOfTheFrames()
		{
			using (Device device = Bus.Open(308))
			{
				device.SourceFormat = Format(320, 240, ColorFormat.BAYER_RGGB_10);
				device.SaveConfig(2);
				// Config 0 gives back the default 640x480 GRAY_8 format, not the one just saved.
				device.LoadConfig(0);
				device.Start();
				Image image = Bus.Grab(device);
				Assert.Equal(Format(640, 480, ColorFormat.GRAY_8), image.ImageFormat);
				device.UnlockNextImage(image);
				// Stopped first, because LoadConfig on a started camera is refused (see
				// ConfigZeroAndMissingConfigsAreRefused).
				device.Stop();
				device.LoadConfig(2);
				device.Start();
				image = Bus.Grab(device);
				Assert.Equal(Format(320, 240, ColorFormat.BAYER_RGGB_10), image.ImageFormat);
				device.UnlockNextImage(image);
				device.Stop();
				device.DeleteConfig(2);
				Assert.Throws<Exception>(() => device.LoadConfig(2));
			}
		}

		[Fact]
		public void ConfigZeroAndMissingConfigsAreRefused()
		{
			using (Device device = Bus.Open(309))
			{
				Assert.Throws<Exception>(() => device.SaveConfig(0));
				Assert.Throws<Exception>(() => device.DeleteConfig(0));
				Assert.Throws<Exception>(() => device.DeleteConfig(3));
				Assert.Throws<Exception>(() => device.LoadConfig(10));
				device.SaveConfig(1);
				device.Start();
				// Config 1 exists by now, so this refusal comes from the camera running.
				Assert.Throws<Exception>(() => device.LoadConfig(1));
			}
		}

		[Fact]
		public void ObsoleteSourceFormatSettersRefuseNullStartedAndIndexOne()
		{
			using (Device device = Bus.Open(310))
			{
				var e = Assert.Throws<Exception>(() => device.SourceFormat = null);
				Assert.Equal(ErrorNumber.E_GENERIC, e.Number);
				// Index 1 is refused on a fresh device, while index 0 is accepted in
				// FramesFollowTheObsoleteSourceFormatSetters.
				Assert.Throws<Exception>(() => device.SourceFormatIndex = 1);
				device.Start();
				Assert.Throws<Exception>(() => device.SourceFormat = Format(320, 240, ColorFormat.GRAY_8));
			}
		}
	}
}
