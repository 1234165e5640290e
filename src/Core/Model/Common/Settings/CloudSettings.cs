/*
 * Implements ISettings by passing every read, write, delete and save call, with its arguments, to
 * the static CloudStorage. The class keeps no state, so all instances use the same underlying
 * storage and behave alike.
 */
using Assets.Core.Dependencies.Storages;

namespace Assets.Core.Model.Common.Settings
{
	public class CloudSettings : ISettings
	{
		public bool IsExist(string key)
		{
			return CloudStorage.IsExist(key);
		}

		public string GetString(string key)
		{
			return CloudStorage.GetString(key);
		}

		public float GetFloat(string key)
		{
			return CloudStorage.GetFloat(key);
		}

		public int GetInt(string key)
		{
			return CloudStorage.GetInt(key);
		}

		public void SetString(string key, string value)
		{
			CloudStorage.SetString(key, value);
		}

		public void SetFloat(string key, float value)
		{
			CloudStorage.SetFloat(key, value);
		}

		public void SetInt(string key, int value)
		{
			CloudStorage.SetInt(key, value);
		}

		public void DeleteAll()
		{
			CloudStorage.DeleteAll();
		}

		public void DeleteKey(string key)
		{
			CloudStorage.DeleteKey(key);
		}

		public void Save()
		{
			CloudStorage.Save();
		}
	}
}
