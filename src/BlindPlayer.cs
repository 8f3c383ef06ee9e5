using System.Collections;
using UnityEngine;

public class BlindPlayer : MonoBehaviour
{
    public virtual IEnumerator Start()
    {
        var guiScript = GameObject.Find("Camera").GetComponent(typeof(InGameGUI));
        // Turns the whiteout on through reflection with argument 4, then turns it off after 1.2
        // seconds with argument 0.8.
        guiScript.GetType().InvokeMember("EnableWhiteout", System.Reflection.BindingFlags.InvokeMethod, null, guiScript, new object[] { 4 });
        yield return new WaitForSeconds(1.2f);
        guiScript.GetType().InvokeMember("DisableWhiteout", System.Reflection.BindingFlags.InvokeMethod, null, guiScript, new object[] { 0.8f });
    }

    public virtual void Main()
    {
    }
}
