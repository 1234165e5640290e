// Stand-in of the Unity engine: downloads and asset bundles. Nothing is downloaded here: a request
// is done at once with an error, and carries no data, texture or bundle.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class WWW : CustomYieldInstruction, IDisposable
{
    public WWW(string url) { this.url = url; }
    public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url) { }

    public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

    public string url { get; }
    public string error => "Downloads are not available in the engine stand-in: " + url;
    public bool isDone => true;
    public float progress => 1;
    public byte[] bytes => new byte[0];
    public string text => "";
    public Texture2D texture => new Texture2D(0, 0);
    public AssetBundle assetBundle => null;
    public override bool keepWaiting => false;

    public void Dispose() { }
}

public class AssetBundle : Object
{
    public Object LoadAsset(string name, Type type) => null;
    public void Unload(bool unloadAllLoadedObjects) => IsDestroyed = true;
}
