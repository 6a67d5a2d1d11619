using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
    /// <summary>
    /// Tree node for a float parameter, shown as double.
    /// </summary>
    public class DoubleParameterVM : RangeParameterVM<double>
    {
        private readonly ICOMFloatParameter floatParameter;

        public DoubleParameterVM(ICOMFloatParameter aFloatParameter, IWITecControlParameterLocker aLocker) : base(
            aLocker, aFloatParameter)
        {
            floatParameter = aFloatParameter;
        }

        protected override double getValue()
        {
            return floatParameter.GetValue();
        }

        protected override Task setValue(double value)
        {
            // The application takes float, so the value is narrowed and may lose precision.
            return Task.Run(() => { floatParameter.SetValue((float) value); });
        }

        protected override (double,double) getRange()
        {
            return floatParameter.GetRange();
        }
    }
}
