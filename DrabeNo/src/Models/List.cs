/*
 * Data-contract model carrying only the members inherited from BaseObject.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DrabeNo.Models
{
	[DataContract]
	public class List : BaseObject
	{
		public List() {}
	}
}
