/*
 * Common contract for device property controls: identity, availability and a Changed event.
 * WriteValue and ReadValue persist the value as text, Refresh updates it, and
 * StopPreviewWhenChanging is a flag for preview handling.
 */
using System.Windows.Forms;
using System;
using System.IO;

namespace RenreVia.Interfaces
{
	public interface IBasePropertyControl
	{
		string Name { get; }
		CommonPropertyIDs Id { get; }
		bool Available { get; }
		event EventHandler<EventArgs> Changed;
		void Initialize();
		void WriteValue(TextWriter tw);
		void ReadValue(string value);
		void Refresh();
		bool StopPreviewWhenChanging { get; }
	}
}
