/*
 * Option objects for choosing the signal offset: a fixed user value, the minimum, or an average
 * over a wavenumber range. The protected constructor on the abstract base means only subclasses
 * can be created.
 */
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.ParticleManager.SpectrumPropertyCalculator
{
  abstract class SignalOffsetOptions
  {
    protected  SignalOffsetOptions()
    {
    }
  }

  class SignalOffsetOptionsUserDefinedValue : SignalOffsetOptions
  {
    public SignalOffsetOptionsUserDefinedValue(float aOffsetValue)
    {
      OffsetValue = aOffsetValue;
    }

    public float OffsetValue { get; }
  }

  /// <summary>
  /// Carries no data; its type alone selects the minimum kind.
  /// </summary>
  class SignalOffsetOptionsMinimum : SignalOffsetOptions
  {
    public SignalOffsetOptionsMinimum()
    {
    }
  }

  class SignalOffsetOptionsRangeAverage : SignalOffsetOptions
  {
    public SignalOffsetOptionsRangeAverage(DoubleRange aRange)
    {
      Range = aRange;
    }

    public DoubleRange Range { get; }
  }
}
