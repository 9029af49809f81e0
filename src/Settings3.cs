namespace FendaFen
{
	/// <summary>
	/// The native settings (version 3) block that Settings3 reads and writes at fixed offsets.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size = 12)]
	internal struct _DalnoVanSettings3
	{
	}
}//namespace FendaFen
