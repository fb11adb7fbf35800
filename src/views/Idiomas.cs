/*
 * Pairs a description with a code; its string form is just the description.
 */
namespace Bellario.views
{
    public class Idiomas
    {
       public string Descripcio { get; set; }
       public string Codi { get; set; }

        public override string ToString()
        {
            return Descripcio;
        }
    }
}
