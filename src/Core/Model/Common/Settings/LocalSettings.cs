/*
 * Implements ISettings by passing each call straight to Unity's PlayerPrefs, so values persist on
 * the device between sessions.
 */
using UnityEngine;

namespace Assets.Core.Model.Common.Settings
{
  public class LocalSettings : ISettings
  {
    public bool IsExist(string key)
    {
      return PlayerPrefs.HasKey(key);
    }

    /// <summary>
    /// PlayerPrefs returns an empty string, 0 or 0f for missing keys; use IsExist to tell a stored
    /// zero from an absent key.
    /// </summary>
    public string GetString(string key)
    {
      return PlayerPrefs.GetString(key);
    }

    public float GetFloat(string key)
    {
      return PlayerPrefs.GetFloat(key);
    }

    public int GetInt(string key)
    {
      return PlayerPrefs.GetInt(key);
    }

    public void SetString(string key, string value)
    {
      PlayerPrefs.SetString(key, value);
    }

    public void SetFloat(string key, float value)
    {
      PlayerPrefs.SetFloat(key, value);
    }

    public void SetInt(string key, int value)
    {
      PlayerPrefs.SetInt(key, value);
    }

    public void DeleteAll()
    {
      PlayerPrefs.DeleteAll();
    }

    public void DeleteKey(string key)
    {
      PlayerPrefs.DeleteKey(key);
    }

    /// <summary>
    /// Forces pending PlayerPrefs writes to disk.
    /// </summary>
    public void Save()
    {
      PlayerPrefs.Save();
    }
  }
}
