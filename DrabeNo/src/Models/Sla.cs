/*
 * Defines Sla as a BaseObject subclass with only an empty constructor.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace DrabeNo.Models
{
    public class Sla : BaseObject
    {
        public Sla()
        {
        }
    }
}
