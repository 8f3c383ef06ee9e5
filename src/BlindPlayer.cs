using System.Collections;
using UnityEngine;

public class BlindPlayer : MonoBehaviour
{
    public virtual IEnumerator Start()
    {
        var guiScript = GameObject.Find("Camera").GetComponent(typeof(InGameGUI));
        // Starts the whiteout coroutine through reflection with argument 4, then the fade back after
        // 1.2 seconds with argument 0.8.
        ((MonoBehaviour)guiScript).StartCoroutine((IEnumerator)guiScript.GetType().InvokeMember("EnableWhiteout", System.Reflection.BindingFlags.InvokeMethod, null, guiScript, new object[] { 4 }));
        yield return new WaitForSeconds(1.2f);
        ((MonoBehaviour)guiScript).StartCoroutine((IEnumerator)guiScript.GetType().InvokeMember("DisableWhiteout", System.Reflection.BindingFlags.InvokeMethod, null, guiScript, new object[] { 0.8f }));
    }

    public virtual void Main()
    {
    }
}
