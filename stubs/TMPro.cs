// A plain stand-in for the TextMeshPro package (not the real one): a text set on an active object is printed when it changes, and when its object is shown, as the screen would show it.
using System;
using System.Collections.Generic;

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        string t = "";
        public virtual string text
        {
            get => t;
            set { bool changed = t != value; t = value; if (changed && gameObject.activeInHierarchy) Console.WriteLine("{0}: {1}", name, value); }
        }
        public void SetText(string sourceText) => text = sourceText;
        // The stand-in's own: its object was shown (SetActive), so the text it holds comes on screen.
        internal void Shown() { if (t != "" && gameObject.activeInHierarchy) Console.WriteLine("{0}: {1}", name, t); }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class TMP_Dropdown : UnityEngine.MonoBehaviour
    {
        public class OptionData
        {
            public OptionData(string text) { }
        }
        public List<OptionData> options { get; } = new List<OptionData>();
        public int value { get; set; }
    }
}
