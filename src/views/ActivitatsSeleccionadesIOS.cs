/*
 * Data holder with one mutable string property and no logic.
 */
namespace Bellario.views
{
    public class ActivitatsSeleccionadesIOS
    {
        public string IdReserva { get; set; }
    }
}
