/*
 * Pairs a predetermined dialog result with a callback. The base Execute ignores its argument,
 * while the generic subclass casts the argument to T and passes it to the supplied action.
 */
namespace ElvoTra.Base
{
	using System;

	public class ElvoTraDialogUnitTestSettings
	{
		public ElvoTraDialogUnitTestSettings(ElvoTraDialogResult aResult)
		{
			Result = aResult;
		}

		public ElvoTraDialogResult Result { get; }

		public virtual void Execute(object param) 
		{

		}
	}

	public class ElvoTraDialogUnitTestSettings<T> : ElvoTraDialogUnitTestSettings
	{
		private readonly Action<T> executeWhenDialogIsOpen;

		public ElvoTraDialogUnitTestSettings(ElvoTraDialogResult aResult, Action<T> aExecuteWhenDialogIsOpen)
			: base(aResult)
		{
			executeWhenDialogIsOpen = aExecuteWhenDialogIsOpen;
		}

		public override void Execute(object param)
		{
			// A null argument fails the type test and throws, as does any argument not of type T.
			if (!(param is T))
			{
				throw new ArgumentException($"Wrong type {param?.GetType()} for DialogUnitTester.\nExpecting {typeof(T)}");
			}
			executeWhenDialogIsOpen((T)param);
		}
	}
}
