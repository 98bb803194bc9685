// Stand-in for the Ixtarex engine's LocalStorageComponent, a JSON key store saved under the save path (native engine library absent).
using System;
using Newtonsoft.Json.Linq;

namespace Ixtarex.Engine
{
	public class LocalStorageComponent : Component, IDataProvider
	{
		protected JObject mData;

		public virtual string FileName { get; set; } = "LocalStorage.json";

		protected override void OnCreate()
		{
			base.OnCreate();
			Load();
		}

		public override void OnStop()
		{
			base.OnStop();
			Save();
		}

		public virtual bool Load()
		{
			mData = null;
			try
			{
				var text = SaveStream.Exists(FileName) ? SaveStream.ReadAllText(FileName) : null;
				if (!string.IsNullOrEmpty(text))
					mData = JObject.Parse(text);
			}
			catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is System.IO.IOException)
			{
				Ixtarex.Log.AddEntry(Ixtarex.Logs.LogLevel.Warning, $"Local storage \"{FileName}\" could not be read: {e.Message}", "Engine");
			}
			var loaded = mData != null;
			mData ??= new JObject();
			return loaded;
		}

		public virtual bool Save()
		{
			if (mData == null)
				return false;
			using (var stream = SaveStream.OpenWrite(FileName))
				stream.Write(mData.ToString());
			return true;
		}

		private JObject Data => mData ??= new JObject();

		public bool HasMember(string key) => Data.ContainsKey(key);

		public T Get<T>(string key, T defaultValue = default(T))
		{
			if (!Data.TryGetValue(key, out var token))
				return defaultValue;
			if (token is T direct)
				return direct;
			if (token.Type == JTokenType.Null)
				return default(T);
			try
			{
				return token.ToObject<T>();
			}
			catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidCastException || e is Newtonsoft.Json.JsonException)
			{
				return defaultValue;
			}
		}

		public void Set<T>(string key, T value)
		{
			Data[key] = value == null ? JValue.CreateNull() : value as JToken ?? JToken.FromObject(value);
		}

		public void Remove(string key) => Data.Remove(key);

		void IDataProvider.Save() => Save();
	}

	public interface IDataProvider
	{
		T Get<T>(string key, T defaultValue = default(T));
		void Set<T>(string key, T value);
		void Save();
	}
}
