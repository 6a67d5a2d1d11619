/*
 * Shows a trigger parameter as a bindable command. Running it fires the trigger on the thread pool
 * and puts any exception message into ErrorTextSetValue, clearing that text on success.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ElvoTra.Base;
using ElvoTra.COM.Client;

// ReSharper disable once CheckNamespace
namespace ElvoTra.COM
{
	public class TriggerParameterVM : ParameterVMBase
	{
		#region Attributes


		private readonly ICOMTriggerParameter triggerParameter;

		
		private ICommand executeCommand;


		#endregion


		#region Construction


		public TriggerParameterVM(ICOMTriggerParameter aTriggerParameter, IWITecControlParameterLocker aLocker) : base(aLocker, aTriggerParameter)
		{
			triggerParameter = aTriggerParameter;
		}


		#endregion


		#region Properties
		

		/// <summary>
		/// The command is created on first access and reused after that.
		/// </summary>
		public ICommand ExecutedCommand
		{
			get
			{
				if (executeCommand == null)
				{
					executeCommand = new ActionCommand(() => executeTrigger());
				}
				return executeCommand;
			}
		}


		#endregion


		#region Methods


		/// <summary>
		/// Because this is async void, no caller can catch its exceptions, so every exception is
		/// caught here and shown as error text.
		/// </summary>
		private async void executeTrigger()
		{
			try
			{
				await Task.Run(() =>
				{
					triggerParameter.ExecuteTrigger();					
				});

				ErrorTextSetValue = null;
			}
			catch (Exception ex)
			{
				ErrorTextSetValue = ex.Message;
			}
		}

		#endregion
	}
}
