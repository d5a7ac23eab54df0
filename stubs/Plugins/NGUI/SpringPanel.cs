// Stand-in for NGUI's SpringPanel: springs a panel to a target position over game time, its clip staying in place.
using System;
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    public Vector3 target;
    public float strength = 10f;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }

    // Closes the distance exponentially (strength per second, unscaled time), then stops on target.
    void Update()
    {
        Transform t = transform;
        Vector3 before = t.localPosition;
        float k = 1f - (float)Math.Exp(-strength * Time.unscaledDeltaTime);
        Vector3 after = before + (target - before) * k;
        bool done = (target - after).sqrMagnitude < 0.0001f;
        if (done) after = target;
        t.localPosition = after;

        Component[] panels = gameObject.GetComponents(typeof(UIPanel));
        if (panels.Length > 0)
        {
            UIPanel panel = (UIPanel)panels[0];
            panel.clipOffset = new Vector2(panel.clipOffset.x - (after.x - before.x), panel.clipOffset.y - (after.y - before.y));
        }
        if (done) enabled = false;
    }
}
