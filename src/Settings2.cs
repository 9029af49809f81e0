namespace FendaFen
{
}//namespace FendaFen
