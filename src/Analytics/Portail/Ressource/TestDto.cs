/*
 * Plain data object pairing an integer Id with a string Nom.
 */
namespace CyteNor.Analytics.Portail.Ressource
{
    public class TestDto
    {

        public int Id
        {
            get;
            set;
        }

        public string Nom
        {
            get;
            set;
        }
    }
}
