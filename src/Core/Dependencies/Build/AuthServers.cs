/*
 * Serializable list of named server entries with a selected index. Names and URLs are parallel
 * lists that AddServer and Remove change together. Name and Url read or write the entry at
 * CurrentIndex.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Core.Dependencies.Build
{
	[Serializable]
	public class AuthServers
	{
		public int CurrentIndex;
		public List<string> ServerNames = new List<string> { "Production" };
		public List<string> ServerUrls = new List<string> { String.Empty };

		public string Name
		{
			get { return ServerNames[CurrentIndex]; }
			set { ServerNames[CurrentIndex] = value; }
		}

		public string Url
		{
			get { return ServerUrls[CurrentIndex]; }
			set { ServerUrls[CurrentIndex] = value; }
		}

		public int ServersCount
		{
			get { return ServerNames.Count; }
		}

		public void AddServer(bool select = false, string name = null)
		{
			// The default name uses the count before adding: with one server, the new one is
			// "Server 1".
			var serverName = name ?? String.Format("Server {0}", ServerNames.Count);
			ServerNames.Add(serverName);
			ServerUrls.Add(String.Empty);
			if (select)
				CurrentIndex = ServerNames.Count - 1;
		}

		public void Remove(int index)
		{
			if (index < 0 || index >= ServerNames.Count)
			{
				Debug.LogError("Index is out of range");
				return;
			}
			ServerNames.RemoveAt(index);
			ServerUrls.RemoveAt(index);
			// Removal always selects the last remaining entry; removing the only entry leaves
			// CurrentIndex at -1.
			CurrentIndex = ServerNames.Count - 1;
		}
	}
}
