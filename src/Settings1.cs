namespace FendaFen
{
	/// <summary>
	/// The native settings (version 1) block that Settings1 reads and writes at fixed offsets.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size = 40)]
	internal struct _DalnoVanSettings1
	{
	}
}//namespace FendaFen
