using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Xml;

namespace MisaZo.Win.Settings
{
	/// <summary>
	/// Keeps each settings class in a file of its own (its full name, ".xml"), written with the MisaZo XML serializer.
	/// A file that cannot be read or written goes through <see cref="FileHelper.FileErrorHandler"/>.
	/// </summary>
	public static class SettingsProvider
	{
		/// <summary>
		/// One object per settings class; every access locks this dictionary.
		/// </summary>
		private static readonly Dictionary<Type, object> _settings = new Dictionary<Type, object>();
		private static SettingsStorageMode _mode = SettingsStorageMode.AppDataFolder;

		/// <summary> Sets where the program keeps its settings; they are read from there when first used. </summary>
		public static void Load(SettingsStorageMode mode)
		{
			lock (_settings)
			{
				// Emptying the cache makes each class read again from the new place when next
				// used.
				_mode = ProgramMode(mode);
				_settings.Clear();
			}
		}

		/// <summary> Writes every settings object in use. </summary>
		public static void Save() => Save(_mode);

		/// <summary> Writes every settings object in use; those that go where the program keeps its settings go to the place of <paramref name="mode"/>. </summary>
		public static void Save(SettingsStorageMode mode)
		{
			KeyValuePair<Type, object>[] settings;
			lock (_settings)
				settings = new List<KeyValuePair<Type, object>>(_settings).ToArray();

			foreach (var pair in settings)
			{
				// Save with a mode does not change the loaded mode, so later reads still come from
				// the loaded place.
				var filePath = GetFilePath(pair.Key, ProgramMode(mode));
				DirectoryHelper.EnsurePathExists(Path.GetDirectoryName(filePath));
				FileHelper.Perform(filePath, FileOperationType.Write, path =>
				{
					using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
						new XmlSerializer().Serialize(writer, pair.Value, pair.Key);
				});
			}
		}

		/// <summary> The file a settings class is kept in. </summary>
		public static string GetFilePath(Type type) => GetFilePath(type, _mode);

		internal static object Get(Type type)
		{
			lock (_settings)
			{
				if (!_settings.TryGetValue(type, out var settings))
					_settings[type] = settings = Read(type) ?? Activator.CreateInstance(type, true);
				return settings;
			}
		}

		internal static void Set(Type type, object settings)
		{
			lock (_settings)
				_settings[type] = settings;
		}

		private static object Read(Type type)
		{
			var filePath = GetFilePath(type, _mode);
			if (!File.Exists(filePath))
				return null;

			object settings = null;
			FileHelper.Perform(filePath, FileOperationType.Read, path =>
			{
				using (var reader = XmlReader.Create(path))
					settings = new XmlDeserializer { IgnoreMissingProperties = true }.Deserialize(reader, type);
			});
			return settings;
		}

		/// <summary>
		/// Default, File and ForNextInstance name no place, so they keep the current mode.
		/// </summary>
		private static SettingsStorageMode ProgramMode(SettingsStorageMode mode)
			=> mode == SettingsStorageMode.Default || mode == SettingsStorageMode.File || mode == SettingsStorageMode.ForNextInstance ? _mode : mode;

		private static string GetFilePath(Type type, SettingsStorageMode programMode)
		{
			// A class marked with a place always goes there; for example, a class marked
			// RoamingUser goes to the roaming folder whatever the program mode.
			var mode = type.GetCustomAttribute<SettingsStorageAttribute>()?.Mode ?? SettingsStorageMode.Default;
			if (mode == SettingsStorageMode.Default || mode == SettingsStorageMode.File || mode == SettingsStorageMode.ForNextInstance)
				mode = programMode;
			return Path.Combine(GetFolderPath(mode), type.FullName + ".xml");
		}

		private static string GetFolderPath(SettingsStorageMode mode)
		{
			// The folder is named after the entry assembly, or after this library when there is no
			// entry assembly.
			var product = (Assembly.GetEntryAssembly() ?? typeof(SettingsProvider).Assembly).GetName().Name;
			switch (mode)
			{
				case SettingsStorageMode.ConfigFile:
					return AppDomain.CurrentDomain.BaseDirectory;
				case SettingsStorageMode.RoamingUser:
					return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), product);
				// AppDataFolder and every other mode go to local application data.
				default:
					return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), product);
			}
		}
	}

	/// <summary> The settings object of one class, read from its file when first used, or created. </summary>
	public static class SettingsProvider<T> where T : class, new()
	{
		public static T Settings
		{
			get => (T)SettingsProvider.Get(typeof(T));
			set => SettingsProvider.Set(typeof(T), value);
		}
	}
}
