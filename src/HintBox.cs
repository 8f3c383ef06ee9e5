using System;
using UnityEngine;

[Serializable]
public class HintBox : MonoBehaviour
{
    public string hint;

    public InGameGUI guiScript;

    public int hintSet;

    public bool toIncrement;

    /// <summary>
    /// Shared by every HintBox, so only boxes whose hintSet equals it show hints; it starts at
    /// zero.
    /// </summary>
    public static int currentSet;

    public HintBox()
    {
        this.hint = string.Empty;
    }

    static HintBox()
    {
    }

    public virtual void OnTriggerStay(Collider collision)
    {
        if (currentSet == hintSet && collision.CompareTag("Player"))
        {
            // Runs on every physics step while the player stays inside, so EnableMessage is
            // started repeatedly, not once.
            guiScript.StartCoroutine_Auto(guiScript.EnableMessage(hint));
        }
    }

    public virtual void OnTriggerExit(Collider collision)
    {
        if (collision.CompareTag("Player"))
        {
            // Clearing only when the shown message is this box's hint leaves another box's message
            // in place.
            if (guiScript.message == hint)
            {
                guiScript.StartCoroutine_Auto(guiScript.DisableMessage());
            }
            if (toIncrement && currentSet == hintSet)
            {
                // Advances once, on the first exit while this box's set is current; checked
                // arithmetic throws on overflow.
                currentSet = checked(currentSet + 1);
            }
        }
    }

    public virtual void Main()
    {
    }
}
