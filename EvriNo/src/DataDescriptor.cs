/*
 * Describes one data item by ID, name, description and .NET type; the four-argument constructor
 * fills all of them, and the empty one leaves them at their defaults.
 */
using System;

using EvriNo.RemoteProfiles;

namespace EvriNo
{
	public class DataDescriptor
	{
		public DataDescriptor(int id, string name, string description, Type dataType)
		{
			this.ID = id;
			this.Name = name;
			this.Description = description;
			this.DataType = dataType;
		}

		public DataDescriptor()
		{
		}

		public string Name { get; set; }
		public string Description { get; set; }
		public int ID { get; set; }
		public Type DataType { get; set; }
	}
}
