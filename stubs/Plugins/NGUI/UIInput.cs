// Stand-in for NGUI's UIInput: a text field whose value is set by the code or the host, and submitted.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public bool selectAllTextOnFocus = true;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    string mValue = "";

    // A new value shows in the field's label and runs onChange.
    public string value
    {
        get { return mValue; }
        set
        {
            if (value == null) value = "";
            if (value == mValue) return;
            mValue = value;
            UILabel[] labels = gameObject.GetComponentsInChildren<UILabel>(true);
            if (labels.Length > 0) labels[0].text = mValue;
            EventDelegate.Execute(onChange);
        }
    }

    // Submits the value, as the Return key does: runs onSubmit.
    public void Submit()
    {
        EventDelegate.Execute(onSubmit);
    }
}
