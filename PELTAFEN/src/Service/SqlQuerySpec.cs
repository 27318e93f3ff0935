/*
 * Models a parameterized SQL query as query text plus a list of named string parameters.
 */
using System.Collections.Generic;

namespace PELTAFEN.Service
{
	// A SQL query model.
	internal class SqlQuerySpec
	{
		public string query { get; set; }
		public List<SqlQueryParams> parameters { get; set; }

		public SqlQuerySpec()
		{
			// The list starts empty rather than null, so parameters can be added right after
			// construction.
			this.parameters = new List<SqlQueryParams>();
		}
	};

	// A SQL query parameter model.
	internal class SqlQueryParams
	{
		public string name { get; set; }
		public string value { get; set; }

		public SqlQueryParams()
		{
		
		}

		public SqlQueryParams(string name, string value)
		{
			this.name = name;
			this.value = value;
		}
	};
}
