using System;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ElvoTra.ParticleScout.Report.XmlIntelliSenseHelper
{
    /// <summary>
    /// An entry of the completion list: a schema name with its data type as description.
    /// </summary>
    abstract class XmlCompletionData : ICompletionData
    {
        protected XmlCompletionData(string aText, string aDataType, double aPriority)
        {
            Text = aText;
            Description = aDataType;
            Priority = aPriority;
        }

        public string Text { get; }
        public object Content => Text;
        public object Description { get; }
        public double Priority { get; }
        public ImageSource Image => null;

        protected abstract string InsertedText { get; }

        public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            textArea.Document.Replace(completionSegment, InsertedText);
        }
    }

    /// <summary>
    /// An element name; popular elements rank first.
    /// </summary>
    class XmlCompletionDataElement : XmlCompletionData
    {
        public XmlCompletionDataElement(string aName, string aDataType, bool aIsPopular) : base(aName, aDataType, aIsPopular ? 1 : 0)
        {
        }

        protected override string InsertedText => Text;
    }

    /// <summary>
    /// An attribute name, inserted with an empty value.
    /// </summary>
    class XmlCompletionDataAttribute : XmlCompletionData
    {
        public XmlCompletionDataAttribute(string aName, string aDataType) : base(aName, aDataType, 0)
        {
        }

        protected override string InsertedText => Text + "=\"\"";
    }
}
