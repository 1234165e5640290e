/*
 * Test component that toggles two keys in CloudStorage on Start. A key that exists is logged and
 * deleted; a missing key is written. Successive runs therefore alternate between writing and
 * removing each value.
 */
using UnityEngine;

namespace Assets.Core.Dependencies.Storages
{
    public class IosStorageTestScript : MonoBehaviour
    {
        void Start()
        {
            Debug.Log("Hello");
            if (CloudStorage.IsExist("FLOAT_KEY"))
            {
                Debug.Log("Float:" + CloudStorage.GetFloat("FLOAT_KEY"));
                CloudStorage.DeleteKey("FLOAT_KEY");
                Debug.Log("Remove float");
            }
            else
            {
                Debug.Log("Set float");
                CloudStorage.SetFloat("FLOAT_KEY", 15.123f);
            }

            if (CloudStorage.IsExist("STRING_KEY"))
            {
                Debug.Log("String:" + CloudStorage.GetString("STRING_KEY"));
                CloudStorage.DeleteKey("STRING_KEY");
                Debug.Log("Remove string");
            }
            else
            {
                Debug.Log("Set string");
                CloudStorage.SetString("STRING_KEY", "New string");
            }

            Debug.Log("End");
        }
    }
}
