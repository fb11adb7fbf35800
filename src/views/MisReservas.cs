/*
 * Plain data holder of five settable strings and one boolean flag, without any logic.
 */
namespace Bellario.views
{
    public class MisReservas
	{
    public string Codigo { get; set; }
		public string Descripcion { get; set; }
    public string Horario { get; set; }
		public string Club { get; set; }
    public string Fecha { get; set; }
    public bool Checked { get; set; }          
}

}
