/*
 * Binds a boolean COM parameter to the generic parameter view model. Reads come straight from the
 * parameter, and writes run on a thread pool task.
 */
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
    public class BoolParameterVM : ParameterVMBase<bool>
    {
        private readonly ICOMBoolParameter boolParameter;

        public BoolParameterVM(ICOMBoolParameter aBoolParameter, IWITecControlParameterLocker aLocker) : base(
            aLocker, aBoolParameter)
        {
            boolParameter = aBoolParameter;
        }

        protected override bool getValue()
        {
            return boolParameter.GetValue();
        }

        protected override Task setValue(bool value)
        {
            // Returning the task lets the base class await the write and record its failure.
            return Task.Run(() => { boolParameter.SetValue(value); });
        }
    }
}
