// Stand-in for NaughtyAttributes' [Button] (an inspector button for a method; the real package can't be had here).
using System;

namespace NaughtyAttributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public partial class ButtonAttribute : Attribute
    {
        public string Text { get; private set; }

        public ButtonAttribute(string text = null)
        {
            Text = text;
        }
    }
}
