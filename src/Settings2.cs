namespace FendaFen
{
	/// <summary>
	/// The native settings (version 2) block that Settings2 reads and writes at fixed offsets.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size = 8)]
	internal struct _DalnoVanSettings2
	{
	}
}//namespace FendaFen
