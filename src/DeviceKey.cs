using System;

namespace FendaFen
{
	/// <summary>
	/// The key of a connected device, as DalnoVanUsbCam.DeviceKeyList lists it and
	/// DalnoVanUsbCam.OpenDevice takes it.
	/// </summary>
	public sealed class DeviceKey
	{
		private int m_vendor_id;
		private int m_product_id;
		private int m_serial;

		/// <param name='vendorId'>USB vendor id encoded as integer having values [0 .. 65535]</param>
		/// <param name='productId'>USB product id encoded as integer having values [0 .. 65535]</param>
		/// <param name='serial'>serial number encoded as integer having values [0 .. 2147483647]</param>
		public DeviceKey(int vendorId, int productId, int serial)
		{
			m_vendor_id = vendorId;
			m_product_id = productId;
			m_serial = serial;
		}

		public int VendorId
		{
			get { return m_vendor_id; }
		}

		public int ProductId
		{
			get { return m_product_id; }
		}

		public int Serial
		{
			get { return m_serial; }
		}
	}//class DeviceKey
}//namespace FendaFen
