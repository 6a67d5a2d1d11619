/*
 * Replaces the HDF5 automatic error handler for the default error stack. On each HDF5 error the
 * stack is walked top down, and every entry's description and depth go into a list that is handed
 * to an optional callback. The constructor registers the handler and Dispose removes it, so only
 * one collector can be registered at a time. Both delegates are held in fields so the pointers
 * given to the native side stay valid while the handler is registered.
 */
using System;
using System.Collections.Generic;

namespace ElvoTra.HDF5ImportExport
{
	public sealed class ErrorDescriptionCollector : IDisposable
	{
		public ErrorDescriptionCollector(Action<IEnumerable<ErrorAtDepth>> onError = null)
		{
			// The check compares the registered handler's method name, so any live collector
			// blocks a second one, not just this instance.
			if (this.isErrorHandlerRegistered())
				throw new Exception("Error handler already registered");

			this.errorDescriptions = new List<ErrorAtDepth>();
			this.errorOccurredCallback = onError;
			this.errorCollectorFunct = new ErrorCollector(this.ErrorCollectorFunc);
			// The collector delegate reaches the handler as its client data pointer, and
			// errorWalker turns that pointer back into a delegate.
			var callbackFuncPtr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(this.errorCollectorFunct);
			this.automaticErrorHandlerFunct = new HDF.PInvoke.H5E.auto_t(this.automaticErrorHandler);
			HDF.PInvoke.H5E.set_auto(HDF.PInvoke.H5E.DEFAULT, this.automaticErrorHandlerFunct, callbackFuncPtr);
		}

		public void Dispose()
		{
			// Setting a null handler turns automatic error reporting off rather than restoring an
			// earlier handler.
			if (this.isErrorHandlerRegistered())
				HDF.PInvoke.H5E.set_auto(HDF.PInvoke.H5E.DEFAULT, null, IntPtr.Zero);
		}

		private delegate void ErrorCollector(HDF.PInvoke.H5E.error_t dsc, uint depth);

		private void ErrorCollectorFunc(HDF.PInvoke.H5E.error_t description, uint depth)
		{
			this.errorDescriptions.Add(new ErrorAtDepth(description.desc, depth));
		}

		private bool isErrorHandlerRegistered()
		{
			HDF.PInvoke.H5E.auto_t au = null;
			IntPtr cbackFuncPtr = IntPtr.Zero;
			HDF.PInvoke.H5E.get_auto(HDF.PInvoke.H5E.DEFAULT, ref au, ref cbackFuncPtr);
			return au?.Method.Name == nameof(this.automaticErrorHandler);
		}
		//automatic Error Handling (to override) because Error stack is not cleared/reset after error in HDF.Pinvoke lib
		private int automaticErrorHandler(long stackId, IntPtr callbackFunc)
		{
			// The list is cleared for each error, so the callback sees only the entries of the
			// current error stack.
			this.errorDescriptions.Clear();
			var retVal = HDF.PInvoke.H5E.walk(stackId, HDF.PInvoke.H5E.direction_t.H5E_WALK_DOWNWARD, errorWalker, callbackFunc);
			this.errorOccurredCallback?.Invoke(this.errorDescriptions);
			return retVal;
		}

		/// <summary>
		/// Returning 0 lets the walk continue to the next entry; n is the entry's position and is
		/// passed on as its depth.
		/// </summary>
		private static int errorWalker(uint n, ref HDF.PInvoke.H5E.error_t errorDsc, IntPtr callbackPtr)
		{
			var del = System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer<ErrorCollector>(callbackPtr);
			del(errorDsc, n);
			return 0;
		}

		private readonly List<ErrorAtDepth> errorDescriptions;
		private readonly Action<IEnumerable<ErrorAtDepth>> errorOccurredCallback;
		private readonly ErrorCollector errorCollectorFunct;
		private readonly HDF.PInvoke.H5E.auto_t automaticErrorHandlerFunct;
	}
}
