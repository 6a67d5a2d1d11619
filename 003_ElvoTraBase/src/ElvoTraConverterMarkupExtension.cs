/*
 * Lets converter subclasses be written directly as XAML markup extensions. On the first call,
 * ProvideValue creates an instance of the concrete subclass through its parameterless constructor,
 * and later calls on the same extension return that cached object.
 */
using System;
using System.Windows.Markup;

namespace ElvoTra.Base
{
    public abstract class ElvoTraConverterMarkupExtension : MarkupExtension
    {
        object instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (this.instance == null)
            {
                Type markupType = this.GetType();

                this.instance = Activator.CreateInstance(markupType);
            }

            var obj = this.instance;

            if (obj == null)
                throw new Exception($"CreateInstance for Type \"{this.GetType()}\" returns null");

            return obj;
        }
    }
}
