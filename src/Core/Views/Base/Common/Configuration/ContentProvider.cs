/*
 * Looks up sprites by content type and name in a serialized list of (type id, sprite list)
 * records. Each type's name-to-sprite dictionary is built the first time that type is requested.
 * It is then cached in an array slot indexed by the type's integer value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Core.Dependencies.Config;
using Assets.Core.Views.Base.Common.UI;

using UnityEngine;

namespace Assets.Core.Views.Base.Common.Configuration
{
	[Serializable]
	public class SKeyValue<K, V>
	{
		/// <summary>
		/// Fields are private but marked SerializeField, so they are stored by Unity yet read-only
		/// to code through Key and Value.
		/// </summary>
		[SerializeField]
		private K _key;
		[SerializeField]
		private V _value;

		public SKeyValue(K key, V value)
		{
			_key = key;
			_value = value;
		}

		public K Key { get { return _key; } }
		public V Value { get { return _value; } }
	}

	[Serializable]
	public class SKeyValueImpl : SKeyValue<int, List<Sprite>>
	{
		public SKeyValueImpl(int key, List<Sprite> value) : base(key, value)
		{
		}
	}

	[Serializable]
	public class ContentProvider : ProjectConfigurationObject<ContentProvider>, ISpriteProvider
	{
		[SerializeField]
		private List<SKeyValueImpl> _list;

		protected List<SKeyValueImpl> List
		{
			// A list left null after deserialization is replaced with an empty one.
			get { return _list ?? (_list = new List<SKeyValueImpl>()); }
		}

		/// <summary>
		/// One slot exists per ContentType value; a slot is filled on first lookup and is never
		/// rebuilt, so later list changes are not seen.
		/// </summary>
		private readonly Dictionary<string, Sprite>[] _content = new Dictionary<string, Sprite>[Enum.GetValues(typeof(ContentType)).Length];

		public Sprite GetSpriteByName(ContentType contentType, string spriteName)
		{
			int index = (int)contentType;
			if (index >= _content.Length)
			{
				return null;
			}

			if (_content[index] == null)
			{
				_content[index] = new Dictionary<string, Sprite>();
				// Only the first record with a matching key is used; duplicate sprite names inside
				// that record make Add throw.
				SKeyValueImpl record = List.FirstOrDefault(l => l.Key == (int)contentType);
				if (record != null)
				{
					for (int i = 0; i < record.Value.Count; i++)
					{
						_content[index].Add(record.Value[i].name, record.Value[i]);
					}
				}
			}

			Sprite result;
			// An unknown name leaves result null, so null is returned.
			_content[index].TryGetValue(spriteName, out result);
			return result;
		}
	}
}
