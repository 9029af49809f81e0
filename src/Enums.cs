using System;
using System.Collections.Generic;

namespace FendaFen
{
	/// <summary>
	/// The types of the native device callback.
	/// </summary>
	/// <param name="CALLBACK_LUT_CHANGED">Signals any change in the LUT. SDK function: DalnoVanDWLutUseCase("description").</param>
	/// <param name="CALLBACK_SOURCE_FORMAT_CHANGED">Signals any change of physical sensor, for example when using connectable sensor modules. SDK function: DalnoVanDmGetSourceFormat("description").</param>
	/// <param name="CALLBACK_PROPERTY_VALUE_CHANGED">Signals that a property has changed as a reaction to a change of another property. SDK function: DalnoVanDmGetProperty("description").</param>
	/// <param name="CALLBACK_PROPERTY_LIST_CHANGED">Not used anymore. Will be replaced by CALLBACK_PROPERTY_INFO_CHANGED and CALLBACK_PROPERTY_ATTRIBS_CHANGED when needed (rather seldom).</param>
	/// <param name="CALLBACK_SOURCE_FORMAT_LIST_CHANGED">Not used anymore. Will be implemented as update of ComboBox if device with connectable sensor modules is used.</param>
	/// <param name="CALLBACK_TARGET_FORMAT_LIST_CHANGED">List of available target formats changed. GUI needs update of affected targetFormat ComboBoxes (etc.)</param>
	/// <param name="CALLBACK_PROPERTY_INFO_CHANGED">Infos of a property has changed (limits, name, etc.)</param>
	/// <param name="CALLBACK_PROPERTY_ATTRIBS_CHANGED">Attributes of a property has changed (is readonly, is volatile, etc.)</param>
	public enum _DalnoVanDeviceCallbackType
	{
		/// <summary>
		/// Numbering starts at 1 and each later member takes the next value, so
		/// CALLBACK_PROPERTY_ATTRIBS_CHANGED is 8. Inserting a member shifts every later value, and
		/// RaiseEvent switches on these values.
		/// </summary>
		CALLBACK_LUT_CHANGED = 1,
		CALLBACK_SOURCE_FORMAT_CHANGED,
		CALLBACK_PROPERTY_VALUE_CHANGED,
		CALLBACK_PROPERTY_LIST_CHANGED,
		CALLBACK_SOURCE_FORMAT_LIST_CHANGED,
		CALLBACK_TARGET_FORMAT_LIST_CHANGED,
		CALLBACK_PROPERTY_INFO_CHANGED,
		CALLBACK_PROPERTY_ATTRIBS_CHANGED
	}

	/// <summary>
	/// Represents the a represenation of the color formats supported by the DalnoVanUsbCam*.
	/// </summary>
	/// <remarks>
	/// BGR_3X8 and ARGB_4X8 are special aliasing formats used for byte-transfer from camera to PC only for RGB video data. Don't use them for any other purpose!
	/// </remarks>
	/// <param name="ARGB_4X8">byte ordering: B,G,R,alpha; alpha is set to 0xff.</param>
	/// <param name="RGB_565">HiCOLOR 15 bit color mode: not supported anymore. Reserved for accidentical use.Don't use it!</param>
	/// <param name="BGR_3X8">byte ordering: R,G,B</param>
	/// <param name="YUYV_4X8">4:2:2 YUV, byte ordering Y0,U0,Y1,V0</param>
	/// <param name="GRAY_8">gray scale 8 bit </param>
	/// <param name="BAYER_GBRG_8">BAYER pattern GBRG (first row GB, second row RG), 8 bits per pixel</param>
	/// <param name="BAYER_BGGR_8">BAYER pattern BGGR (first row BG, second row GR), 8 bits per pixel</param>
	/// <param name="BAYER_RGGB_8">BAYER pattern RGGB (first row RG, second row GB), 8 bits per pixel</param>
	/// <param name="BAYER_GRBG_8">BAYER pattern GRBG (first row GR, second row BG), 8 bits per pixel</param>
	/// <param name="GRAY_10">gray scale 10 bit in 16 bit data word</param>
	/// <param name="BAYER_GBRG_10">BAYER pattern GBRG (first row GB, second row RG), 10 bits per pixel in 16 bit data word</param>
	/// <param name="BAYER_BGGR_10">BAYER pattern BGGR (first row BG, second row GR), 10 bits per pixel in 16 bit data word</param>
	/// <param name="BAYER_RGGB_10">BAYER pattern RGGB (first row RG, second row GB), 10 bits per pixel in 16 bit data word</param>
	/// <param name="BAYER_GRBG_10">BAYER pattern GRBG (first row GR, second row BG), 10 bits per pixel in 16 bit data word</param>
	/// <param name="GRAY_16">gray scale 16 bit</param>
	/// <param name="BGR_3X16">byte ordering: R,G,B</param>
	/// <param name="BAYER_GBRG_16">BAYER pattern GBRG (first row GB, second row RG), 16 bits per pixel</param>
	/// <param name="BAYER_BGGR_16">BAYER pattern BGGR (first row BG, second row GR), 16 bits per pixel</param>
	/// <param name="BAYER_RGGB_16">BAYER pattern RGGB (first row RG, second row GB), 16 bits per pixel</param>
	/// <param name="BAYER_GRBG_16">BAYER pattern GRBG (first row GR, second row BG), 16 bits per pixel</param>
	public enum ColorFormat
	{
		/// <summary>
		/// Every value is explicit, so a member is identified by its number, not its position.
		/// RGB_565 is declared before BGR_3X8 yet is 2, while BGR_3X8 is 1. Reordering is harmless,
		/// but renumbering changes the meaning of stored values.
		/// </summary>
		ARGB_4X8 = 0,
		RGB_565 = 2,

		BGR_3X8 = 1,
		YUYV_4X8 = 3,

		/// <summary>
		/// The gray and Bayer groups take consecutive values by depth: 8 bit 4 to 8, 10 bit 9 to
		/// 13, and 16 bit 14 to 19, with BGR_3X16 between GRAY_16 and the Bayer patterns.
		/// </summary>
		GRAY_8 = 4,
		BAYER_GBRG_8 = 5,
		BAYER_BGGR_8 = 6,
		BAYER_RGGB_8 = 7,
		BAYER_GRBG_8 = 8,

		GRAY_10 = 9,
		BAYER_GBRG_10 = 10,
		BAYER_BGGR_10 = 11,
		BAYER_RGGB_10 = 12,
		BAYER_GRBG_10 = 13,

		GRAY_16 = 14,
		BGR_3X16 = 15,
		BAYER_GBRG_16 = 16,
		BAYER_BGGR_16 = 17,
		BAYER_RGGB_16 = 18,
		BAYER_GRBG_16 = 19
	}

	/// <summary>
	/// Configures special image handling that is performed by the DalnoVanUsbCam* in addition to the actual colour representation.
	/// </summary>
	/// <remarks>
	/// If multiple flags are given, the CORRECTION_LUT_* formats cannot be applied together with color conversion.
	/// </remarks>
	/// <param name="STANDARD">Image represents pure data. No modification is performed.</param>
	/// <param name="VERTICAL_MIRRORED">if set: vertical mirrored image.</param>
	/// <param name="HORIZONTAL_MIRRORED">if set: horizontal mirrored image.</param>
	/// <param name="INTERLACED_FIELD0">if set: new interlaced frame after every second frame (field 0)</param>
	/// <param name="INTERLACED_FIELD1">if set: new interlaced frame after every second frame (field 1)</param>
	/// <param name="INTERLACED_FRAME">if set: odd/even lines in one frame</param>
	/// <param name="CORRECTION_LUT_1CHANNEL_8">if set: correct image using 1channel 8bit color LUT. (e.g. dark areas have higher amplifications)</param>
	/// <param name="CORRECTION_LUT_4CHANNEL_8">if set: correct image using 4channel 8bit color LUT. (LUT may contain different curves for each channel)</param>
	/// <param name="CORRECTION_LUT_1CHANNEL_10">if set: correct image using 1channel 10bit color LUT</param>
	/// <param name="CORRECTION_LUT_4CHANNEL_10">if set: correct image using 4channel 10bit color LUT</param>
	/// <param name="USER_ROI">if set: new user ROI was set</param>
	/// <param name="SUBSAMPLED">if set: subsampled image with detector hardware</param>
	/// <param name="RUN_LENGTH_ENCODED">if set: run length encoded image data</param>
	/// <param name="ALAW_COMPRESSED">if set: compressed with a-law to 8bit from 10bit (a-law or 2x4 DPCM)</param>
	/// <param name="ORDER_TFF">if set: top field first - field priority</param>
	/// <param name="ORDER_BFF">if set: bottom field first - field priority</param>
	/// <param name="CORRECTION_LUT_1CHANNEL_16">if set: correct image using a 16bit 1channel LUT</param>
	/// <remarks>
	/// Currently there is no support for all masks being combined. CORRECTION_LUT_*, RUN_LENGTH_ENCODED, ALAW_COMPRESSED are not supported in combination with other masks.
	/// </remarks>
	[Flags]
	public enum ImageModifier
	{
		/// <summary>
		/// STANDARD is zero and so means no flags at all. HasFlag(STANDARD) is true for every
		/// value, so testing for it needs an equality check.
		/// </summary>
		STANDARD = 0,
		/// <summary>
		/// Every other member is a single distinct bit, so members combine with |, e.g.
		/// VERTICAL_MIRRORED | HORIZONTAL_MIRRORED is 0x03. A new member must take an unused bit.
		/// </summary>
		VERTICAL_MIRRORED = 0x1,
		HORIZONTAL_MIRRORED = 0x02,

		INTERLACED_FIELD0 = 0x04,
		INTERLACED_FIELD1 = 0x08,
		/// <summary>
		/// INTERLACED_FIELD01 has its own bit and is not INTERLACED_FIELD0 | INTERLACED_FIELD1,
		/// which would be 0x0C.
		/// </summary>
		INTERLACED_FIELD01 = 0x10,
		INTERLACED_FRAME = 0x20,

		/// <summary>
		/// Bits do not follow declaration order: CORRECTION_LUT_1CHANNEL_10 (0x080) lies between
		/// CORRECTION_LUT_1CHANNEL_8 (0x040) and CORRECTION_LUT_4CHANNEL_8 (0x100).
		/// </summary>
		CORRECTION_LUT_1CHANNEL_8 = 0x040,
		CORRECTION_LUT_4CHANNEL_8 = 0x100,

		CORRECTION_LUT_1CHANNEL_10 = 0x080,
		CORRECTION_LUT_4CHANNEL_10 = 0x0200,

		USER_ROI = 0x0400,

		SUBSAMPLED = 0x0800,

		RUN_LENGTH_ENCODED = 0x1000,

		ALAW_COMPRESSED = 0x2000,

		ORDER_TFF = 0x4000,
		ORDER_BFF = 0x8000,

		/// <summary>
		/// This is bit 16, so the full set of modifiers does not fit in a 16 bit value.
		/// </summary>
		CORRECTION_LUT_1CHANNEL_16 = 0x10000
	}

	/// <summary>
	/// The type is hidden from designer property browsing and marked obsolete, so every use raises
	/// a build warning pointing to the property interface.
	/// </summary>
	[Flags]
	[Obsolete("Use Property interface instead! See Device.PropertyValue property.")]
	[System.ComponentModel.Browsable(false)]
	public enum Features
	{
		/// <summary>
		/// SETTINGS1 to SETTINGS9 occupy bits 0 to 8, and the trigger flags start at bit 16.
		/// EXT_TRIGGER_SUPPORTED | SOFT_TRIGGER_SUPPORTED is 0x30000, and bits 9 to 15 stay free.
		/// </summary>
		SETTINGS1_SUPPORTED = 0x01,
		SETTINGS2_SUPPORTED = 0x02,
		SETTINGS3_SUPPORTED = 0x04,
		SETTINGS4_SUPPORTED = 0x08,
		SETTINGS5_SUPPORTED = 0x10,
		SETTINGS6_SUPPORTED = 0x20,
		SETTINGS7_SUPPORTED = 0x40,
		SETTINGS8_SUPPORTED = 0x80,
		SETTINGS9_SUPPORTED = 0x100,
		EXT_TRIGGER_SUPPORTED = 0x010000,
		SOFT_TRIGGER_SUPPORTED = 0x020000,
	}
}
