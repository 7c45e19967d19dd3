/*
 * Wraps the service reference's Report array for passing onward.
 */
using System.ComponentModel.DataAnnotations;
using TalvavanPortal.TalvavanServiceReference;

namespace TalvavanPortal.Models
{
    public class ReportList
    {
        public Report[] Reports { get; set; }
    }
}
