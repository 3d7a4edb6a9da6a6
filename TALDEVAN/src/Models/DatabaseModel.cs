/*
 * Plain records nested in one container class: name/value pairs for settings and type/value pairs
 * for claims.
 */
using System;

namespace TALDEVAN.Models
{
    public class DatabaseModel
	{
		public class SettingsTable
		{

			public String Name { get; set; }

			public String Value { get; set; }

		}

		public class ClaimTable
		{

			public String ClaimType { get; set; }

			public String ClaimValue { get; set; }
		}
	}
}
