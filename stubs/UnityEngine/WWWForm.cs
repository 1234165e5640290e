// Stand-in of the Unity engine: a web form (WWWForm). Nothing is sent here, so the fields added to
// it are not kept.
namespace UnityEngine;

public class WWWForm
{
    public void AddField(string fieldName, string value) { }
}
