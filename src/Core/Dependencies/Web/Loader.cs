/*
 * Runs WWW requests as coroutines on a persistent helper object. Load queues a LoaderValue on the
 * object's LoaderHelper, creating both on first use. On the next frame, the helper's Update starts
 * a coroutine for every queued request. Each coroutine waits for its request to finish, then calls
 * onOk when error is null and onError otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using Assets.Core.Dependencies.Utility;

namespace Assets.Core.Dependencies.Web
{
    public class LoaderValue
    {
        public System.Action<WWW> OnOk { get; set; }
        public System.Action<WWW> OnError { get; set; }
        public WWW Request { get; set; }

        public LoaderValue(WWW request, Action<WWW> onOk, Action<WWW> onError)
        {
            OnOk = onOk;
            OnError = onError;
            Request = request;
        }
    }

    public class Loader : UnityEngine.MonoBehaviour
    {
        private static GameObject _helpObject;

        public static void Load(WWW www, System.Action<WWW> onOk, System.Action<WWW> onError)
        {
            // Unity's overloaded == also treats a destroyed object as null, so a destroyed helper
            // is recreated.
            if (_helpObject == null)
            {
                _helpObject = PluginsHelper.CreateOrGetGameObject("HttpLoaderHelper", true);
                _helpObject.AddComponent<LoaderHelper>();
            }

            _helpObject.GetComponent<LoaderHelper>().CmdList.Add(new LoaderValue(www, onOk, onError));
        }
    }

    public class LoaderHelper : UnityEngine.MonoBehaviour
    {
        public List<LoaderValue> CmdList = new List<LoaderValue>();
        private readonly List<LoaderValue> list = new List<LoaderValue>();

        IEnumerator WaitForRequest(UnityEngine.WWW www, System.Action<WWW> onOk, System.Action<WWW> onError)
        {
            yield return www;

            // A null error means success. Either callback may be null, and a null callback is
            // skipped.
            if (www.error == null)
            {
                if (onOk != null) onOk(www);
            }
            else
            {
                if (onError != null) onError(www);
            }
        }

        private void Update()
        {
            // Starts a coroutine for each request in a snapshot of CmdList, then removes exactly
            // those entries, so each queued request is started once.
            if (CmdList.Count > 0)
            {
                list.AddRange(CmdList);

                for (int i = 0; i < list.Count; i++)
                {
                    StartCoroutine(WaitForRequest(list[i].Request, list[i].OnOk, list[i].OnError));
                }

                CmdList.RemoveAll(x => list.Contains(x));
                list.Clear();
            }
        }
    }
}
