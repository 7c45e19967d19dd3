/*
 * A settable pair of strings, Field and Val; AddSurvey takes a list of these.
 */
namespace DrabeNo.Helpers
{
    public class TalvavanProperty
    {
        public string Field { get { return field; } set { field = value; } }
        private string field;

        public string Val { get { return val; } set { val = value; } }

        private string val;
    }
}
