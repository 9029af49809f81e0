namespace FendaFen
{
	/// <summary>
	/// The native settings (version 6) block that Settings6 reads and writes at fixed offsets.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size = 16)]
	internal struct _DalnoVanSettings6
	{
	}
}//namespace FendaFen
