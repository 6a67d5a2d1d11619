using System;
using System.Reflection;
using System.ServiceModel;
using System.Threading;

namespace ElvoTra.Base
{
	/// <summary>
	/// Abstract PublishService used by the publishers of the WCF mechanism to publish the events to the client
	/// </summary>
	/// <typeparam name="T">The callback interface to publish the event to the client</typeparam>
	public abstract class PublishService<T> where T : class
	{
		/// <summary>
		/// Fire the event to publish it to the client
		/// </summary>
		/// <param name="args">The arguments which were passed to the event firing method</param>
		protected static void FireEvent(params object[] args)
		{
			// The operation name is the last '/' segment of the incoming Action, so the publisher
			// method must share the callback method's name. This needs an active OperationContext,
			// meaning it must run inside a service operation.
			var methodName = OperationContext.Current.IncomingMessageHeaders.Action.Split(new[] { '/' });
			FireEvent(methodName[methodName.Length - 1], args);
		}

		private static void FireEvent(string methodName, object[] args)
		{
			Publish(methodName, args);
		}

		private static void Publish(string methodName, object[] args)
		{
			Publish(SubscriptionManager<T>.GetTransientList(methodName), methodName, args);
		}

		private static void Publish(T[] subscribers, string methodName, object[] args)
		{
			//This somehow needs to be in another thread, as otherwise the attached ObjectPublished event would block the sending of all events

			WaitCallback fire = (subscriber) =>
			{
				if (subscriber == null)
					throw new Exception("PublisherService: Subscriber is null");

				Invoke((T)subscriber, methodName, args);
			
			};

			// Each subscriber gets its own thread-pool item, so one slow callback does not delay
			// the others. Delivery order across subscribers is not fixed.
			subscribers.ForEach(subscriber => ThreadPool.QueueUserWorkItem(fire, subscriber));
		}


		private static void Invoke(T subscriber, string methodName, object[] args)
		{
			// The lookup is by name only, so an overloaded callback method makes GetMethod throw
			// AmbiguousMatchException.
			MethodInfo method = typeof(T).GetMethod(methodName);

			try
			{
				method.Invoke(subscriber, args);
			}
			catch (Exception)
			{
                // Any exception from the callback drops this subscriber, whatever the cause.
                SubscriptionManager<T>.RemoveSubscriber(subscriber);
            }
		}
	}
}
