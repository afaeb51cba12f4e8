using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using CALBEREL.Atlas.Loader;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// Loads the element named by the adapter name, e.g. &lt;npriv debug="true"/&gt;, from the loader's
	/// configuration file; without the file the defaults hold.
	/// </summary>
	public abstract class NotesAtlasConfig<T> : INotesAtlasConfig where T : NotesAtlasConfig<T>, new()
	{
		private static readonly Lazy<T> s_instance = new Lazy<T>(() =>
		{
			var config = new T();
			config.load(ATLoaderServices.ConfigFilePath);
			return config;
		});

		public static T Instance
		{
			get { return s_instance.Value; }
		}

		protected abstract string getAdapterName();

		public bool DebugTransfer { get; private set; }

		private void load(string a_configFilePath)
		{
			if (File.Exists(a_configFilePath))
			{
				XElement element = XDocument.Load(a_configFilePath).Descendants(getAdapterName()).FirstOrDefault();
				DebugTransfer = (bool?)element?.Attribute("debug") ?? false;
			}
		}
	}
}
