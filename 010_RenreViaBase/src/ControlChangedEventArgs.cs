/*
 * Event data that carries the changed control as an untyped object.
 */
using System;

namespace RenreVia.Base
{
	public class ControlChangedEventArgs : EventArgs
	{
		public object Control;
	}
}
