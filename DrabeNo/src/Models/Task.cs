/*
 * Task adds an integer type code, a description, a path and a working directory as data members on
 * top of BaseObject. VBScript presets that type code when it is constructed.
 */
using System;
using System.Runtime.Serialization;
using DrabeNo.Enums;

namespace DrabeNo.Models
{
    [DataContract]
    public class Task : BaseObject
	{
        private int type;

        /// <summary>
        /// Kept apart from the inherited Desc, so it serializes as its own member.
        /// </summary>
        private string description;
        private string path;
        private string workingdir;
        [DataMember]
        public int Type
        {
            get { return type; }
            set { type = value; }
        }

        [DataMember]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        [DataMember]
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        [DataMember]
        public string WorkingDir
        {
            get { return workingdir; }
            set { workingdir = value; }
        }
    }

    public class VBScript : Task
    {
        /// <summary>
        /// Private, so only VBScript's own members can call it.
        /// </summary>
        private VBScript()
        {
            // Stores the enum value as the int type code.
            Type = (int)ObjectType.VBSCRIPT;
        }
    }
}
