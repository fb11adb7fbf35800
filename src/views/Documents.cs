/*
 * Holds four settable string properties for one document record, with no validation or behavior.
 */
using System;

namespace Bellario.views
{
	public class Documents
	{
		public String DocumentTypeCode { get; set; }
		public String DocumentTypeLit { get; set; }
		public String ExecTime { get; set; }
		public String Url { get; set; }
	}

}
