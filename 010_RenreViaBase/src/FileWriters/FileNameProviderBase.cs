/*
 * Base for file name providers. Subclasses build names in GetFilenameImpl, and this class adds a
 * one-shot notification fired the first time a name is generated. CallWhenGenerated and
 * GetFilename share a lock and a flag, so a callback registered before or after that moment runs
 * once.
 */
using System;

namespace RenreVia.Base.FileWriters
{
	public abstract class FileNameProviderBase : IFileNameProvider
	{
		private Action<IFileNameProvider> _generatedCallback;
		private readonly object _lock = new object();
		private bool _generatedFilename;
		public abstract void SetDateTime(DateTime dtLocalTime);

		public abstract void Initialize(FileNameProviderModes mode, string extension);

		protected abstract string GetFilenameImpl(FrameInfo frameInfo, bool createDir);

		public abstract string GetDisplayTarget();

		public abstract void DeleteOutput();

		public abstract string GetCaptureSettingsFileName();

		public abstract string TargetObjectName { get; }

		public virtual FilenameParameters ParameterSet
		{
			get;
			protected set;
		}

		/// <summary>
		/// The callback runs under the lock, after the name is built, and only while no name has
		/// yet been generated. It is then cleared, so a racing second caller finds nothing to
		/// invoke.
		/// </summary>
		public string GetFilename(FrameInfo frameInfo=null, bool createDir=true)
		{
			var result = GetFilenameImpl(frameInfo, createDir);
			if (!_generatedFilename)
			{
				lock (_lock)
				{
					_generatedCallback?.Invoke(this);
					_generatedCallback = null;
					_generatedFilename = true;
				}
			}
			return result;
		}

		public abstract string GetLastOutputFilename();

		public abstract void OnCaptureComplete();
		public string Extension { get; protected set; }

		/// <summary>
		/// Only one pending callback is kept; registering again before a name exists replaces the
		/// earlier one.
		/// </summary>
		public void CallWhenGenerated(Action<IFileNameProvider> action)
		{
			lock (_lock)
			{
				if (_generatedFilename)
				{
					action(this);
				}
				else
				{
					_generatedCallback = action;
				}
			}
		}

		public abstract bool IsNull { get; }


		public virtual void ResetDirectoryName() { }

		/// <summary>
		/// The histogram name is derived from the settings name, e.g. "M42_CameraSettings.txt"
		/// becomes "M42_Histogram.csv".
		/// </summary>
		protected void DeleteCaptureSettingsAndHisto()
		{
			var settings = GetCaptureSettingsFileName();
			Utils.SafeDelete(settings);
			Utils.SafeDelete(settings.Replace("CameraSettings","Histogram").Replace(".txt",".csv"));
		}

		public abstract string Dump();
	}
}
