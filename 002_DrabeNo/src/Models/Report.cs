using System;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace DrabeNo.Models
{
    public class Report : BaseObject
    {
        public Report()
        {
            base.Id = 1;
            base.TypeOfElement = (short)DrabeNo.Enums.ObjectType.REPORT;
            base.ElementName = "REPORT";
        }

        [Key]
        public long Id { get; set; }

        public String Name { get; set; }

        public long ObjectGroup { get; set; }
        public String Description { get; set; }
        public long Path { get; set; }
        public long Script { get; set; }
        public String SeverText { get; set; }

    }
}
