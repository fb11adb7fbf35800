/*
 * Holds a single code, which also serves as its string form.
 */
namespace Bellario.views
{
   public class TestItems
    {
        public string Codi { get; set; }

        public override string ToString()
        {
            return Codi;
        }
    }
}
