/*
 * Mutable data holder of string, bool and int properties with no logic of its own; every value is
 * set and read by other code.
 */
namespace Bellario.views
{
    public class ActividadIOS
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public string Horario { get; set; }
        public string Sala { get; set; }
        /// <summary>
        /// Held as a string, so any numeric use needs parsing first.
        /// </summary>
        public string Disponibles { get; set; }
        public bool Enabled { get; set; }
        public bool Checked { get; set; }
        public int Id { get; set; }
        public string IdReserva { get; set; }
        public string Grup { get; set; }
    }
}
