/*
 * Group subtype that carries two flags and six integer settings, all exposed for DataContract
 * serialization. Every property only passes its value straight to its backing field. The class
 * enforces no ranges, no defaults beyond the type defaults and no rules between fields, so
 * whatever reads these values must check them itself.
 */
using System.Runtime.Serialization;

namespace DrabeNo.Models
{
    [DataContract]
    public class InboundGroup : Group
    {
        /// <summary>
        /// Until a setter or the serializer assigns them, these fields hold false or 0.
        /// </summary>
        private bool autoallocation;
        private int minininbound;
        private int movetooutbound;
        private int recoverfromoutbound;
        private int checkinterval;
        private bool harmonicmean;
        private int maxreleaseval;
        private int maxrecoverval;

        /// <summary>
        /// Because the class is marked DataContract, only members tagged DataMember are serialized,
        /// so a new property needs this attribute to be saved.
        /// </summary>
        [DataMember]
        public bool AutoAllocation
        {
            get
            {
                return this.autoallocation;
            }
            set
            {
                this.autoallocation = value;
            }
        }

        /// <summary>
        /// Any int is accepted here, including negative values.
        /// </summary>
        [DataMember]
        public int MinInInbound
        {
            get
            {
                return this.minininbound;
            }
            set
            {
                this.minininbound = value;
            }
        }

        [DataMember]
        public int MoveToOutbound
        {
            get
            {
                return this.movetooutbound;
            }
            set
            {
                this.movetooutbound = value;
            }
        }

        [DataMember]
        public int RecoverFromOutbound
        {
            get
            {
                return this.recoverfromoutbound;
            }
            set
            {
                this.recoverfromoutbound = value;
            }
        }

        /// <summary>
        /// Zero and negative values are stored as given.
        /// </summary>
        [DataMember]
        public int CheckInterval
        {
            get
            {
                return this.checkinterval;
            }
            set
            {
                this.checkinterval = value;
            }
        }

        [DataMember]
        public bool HarmonicMean
        {
            get
            {
                return this.harmonicmean;
            }
            set
            {
                this.harmonicmean = value;
            }
        }

        /// <summary>
        /// Nothing checks this value against MaxRecoverVal or the other counts, so each may be set
        /// independently.
        /// </summary>
        [DataMember]
        public int MaxReleaseVal
        {
            get
            {
                return this.maxreleaseval;
            }
            set
            {
                this.maxreleaseval = value;
            }
        }

        [DataMember]
        public int MaxRecoverVal
        {
            get
            {
                return this.maxrecoverval;
            }
            set
            {
                this.maxrecoverval = value;
            }
        }

    }
}
