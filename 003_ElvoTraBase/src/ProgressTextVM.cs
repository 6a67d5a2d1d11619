using System;

namespace ElvoTra.Base
{
    /// <summary>
    /// A progress text shown in a view; Report may be called from any thread.
    /// </summary>
    public class ProgressTextVM : VMBase, IProgress<string>
    {
        private string text = "";

        public string Text
        {
            get => text;
            private set
            {
                if (text != value)
                {
                    text = value;
                    PropChanged();
                }
            }
        }

        public void Report(string aText)
        {
            Text = aText ?? "";
        }
    }
}
