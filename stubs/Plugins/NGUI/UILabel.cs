// Stand-in for NGUI's UILabel: a widget that keeps its text and font; draws nothing.
using UnityEngine;

public class UILabel : UIWidget
{
    string mText = "";
    Font mFont;

    public string text { get { return mText; } set { mText = value ?? ""; } }
    public Font trueTypeFont { get { return mFont; } set { mFont = value; } }
}
