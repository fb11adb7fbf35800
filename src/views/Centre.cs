/*
 * Plain data holders for centres, room types and activities, with no behaviour beyond ToString;
 * Centre and TipologiaSala show as their description text.
 */
namespace Bellario.views
{
    public class Centre
    {
        public string Descripcio { get; set; }
        public string Codi { get; set; }
        public string InfoHTML { get; set; }

        /// <summary>
        /// Returns Descripcio as is, so an unset description gives null rather than an empty
        /// string.
        /// </summary>
        public override string ToString() => Descripcio;
    }

    public class TipologiaSala
    {
        public string Descripcio { get; set; }
        public string Codi { get; set; }

        public override string ToString() => Descripcio;
    }

    public class Actividad
    {
        public string Codigo { get; set; }
        public string Descripcion { get; set; }
        public string Horario { get; set; }
        public string Sala { get; set; }
        /// <summary>
        /// The available count is stored as text, so any arithmetic on it needs parsing first.
        /// </summary>
        public string Disponibles { get; set; }
        public bool Enabled { get; set; }
        public bool Checked { get; set; }
        public int Id { get; set; }
        public string IdReserva { get; set; }
        public string Grup { get; set; }
        public bool LlistaEspera { get; set; }
    }
    public class ActivitatsSeleccionades
    {
        public string IdReserva { get; set; }
    }
}
