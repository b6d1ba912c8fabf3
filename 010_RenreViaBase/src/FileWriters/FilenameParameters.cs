/*
 * Holds template parameter values keyed by TemplateParameter, with every access under one lock so
 * several threads can share it. A dictionary passed to the constructor is used directly, not
 * copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RenreVia.Base.FileWriters
{
	public class FilenameParameters
	{
		private readonly Dictionary<TemplateParameter, object> _impl;
		private readonly object _lock = new object();
		public FilenameParameters(Dictionary<TemplateParameter,object> dictionary)
		{
			_impl = dictionary;
		}

		public FilenameParameters()
		{
			_impl = new Dictionary<TemplateParameter, object>();
		}

		/// <summary>
		/// Frame time and frame date change on every call. Date, Time and DateTime are set only
		/// while Date is absent, so the session date stays fixed across frames. The nested indexer
		/// calls re-enter the same lock.
		/// </summary>
		public void SetDateTime(DateTime dateTime)
		{
			lock (_lock)
			{
				this[TemplateParameter.FrameTime] = dateTime;
				this[TemplateParameter.FrameDate] = dateTime;
				if(!_impl.ContainsKey(TemplateParameter.Date))
					ReSetDateTime(dateTime);
			}
		}

		/// <summary>
		/// Overwrites all five date keys, including the session ones that SetDateTime keeps.
		/// </summary>
		public void ReSetDateTime(DateTime dateTime)
		{
			lock (_lock)
			{
				this[TemplateParameter.FrameTime] = dateTime;
				this[TemplateParameter.Date] = dateTime;
				this[TemplateParameter.Time] = dateTime;
				this[TemplateParameter.DateTime] = dateTime;
				this[TemplateParameter.FrameDate] = dateTime;
			}
		}

		public Dictionary<string, object> ToDictionary()
		{
			lock (_lock)
			{
				return _impl.ToDictionary(x => x.Key.ToString(), y => y.Value);
			}
		}
		/// <summary>
		/// The getter throws KeyNotFoundException for an unset key, so callers check Contains
		/// first.
		/// </summary>
		public object this[TemplateParameter key]
		{
			get
			{
				lock (_lock)
				{
					return _impl[key];
				}
			}
			set
			{
				lock (_lock)
				{
					_impl[key] = value;
				}
			}
		}

		public bool Contains(TemplateParameter key)
		{
			lock (_lock)
			{
				return _impl.ContainsKey(key);
			}
		}

		public string Dump()
		{
			var sb = new StringBuilder();
			sb.Append("{ ");
			lock(_lock)
			{
				foreach (var thisKey in _impl)
				{
					sb.Append($"{thisKey.Key}={thisKey.Value}, ");
				}
			}
			sb.Append("}");
			return sb.ToString();
		}
	}
}
