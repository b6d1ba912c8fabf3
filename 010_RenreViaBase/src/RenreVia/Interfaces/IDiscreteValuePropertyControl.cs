/*
 * Property control whose value is picked from a list of strings, with an optional properties
 * display.
 */
using System.Collections.Generic;

namespace RenreVia.Interfaces
{
	public interface IDiscreteValuePropertyControl : IBasePropertyControl
	{
		IEnumerable<string> AvalailableValues { get; }

		string Value { get; set; }

		bool HasProperties { get; }
		void ShowProperties();
	}
}
