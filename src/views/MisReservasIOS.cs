namespace Bellario.views
{
    public class MisReservasIOS
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public string Fecha { get; set; }
        public string Club { get; set; }
        public string Horario { get; set; }
        public bool Checked { get; set; }
    }
}
