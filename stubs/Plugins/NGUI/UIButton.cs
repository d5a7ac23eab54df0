// Stand-in for NGUI's UIButton: runs its onClick list when NGUI's click (the OnClick message) reaches it.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    // A button with a collider is enabled through it, as NGUI's is; one without uses its own flag.
    public virtual bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider c = FindCollider();
            return c == null || c.enabled;
        }
        set
        {
            Collider c = FindCollider();
            if (c != null) c.enabled = value;
            else enabled = value;
        }
    }

    Collider FindCollider()
    {
        Component[] found = gameObject.GetComponents(typeof(Collider));
        return found.Length > 0 ? (Collider)found[0] : null;
    }

    void OnClick()
    {
        if (isEnabled) EventDelegate.Execute(onClick);
    }
}
