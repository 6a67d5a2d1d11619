/*
 * Binds a string COM parameter to the generic view model. Reads are direct, and writes run on a
 * thread pool task whose failure the base class records.
 */
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
    public class StringParameterVM : ParameterVMBase<string>
    {
        private readonly ICOMStringParameter stringParameter;

        public StringParameterVM(ICOMStringParameter aStringParameter, IWITecControlParameterLocker aLocker) : base(
            aLocker, aStringParameter)
        {
            stringParameter = aStringParameter;
        }

        protected override string getValue()
        {
            return stringParameter.GetValue();
        }

        protected override Task setValue(string value)
        {
            // The caller gets the task back, so it can await the write.
            return Task.Run(() => { stringParameter.SetValue(value); });
        }
    }
}
