using System;
using System.ComponentModel;

namespace NORVOLOR.Interop.HDF.HDF5
{
    // EventHandler variants for consistent event raising.
    internal static class RaiseEventExtensions
    {
        /// <summary>
        /// Raises the specified generic event. This method supersedes ALL
        /// other typed event raising extensions (for EventHandler&lt;TEventArgs&gt;).
        /// </summary>
        /// <remarks>
        /// As with all event handlers, if there are no subscribers, the result of
        /// evaluating this method is "handler == null", e.g. no event raised. As this
        /// is an extension method, this check is made regardless of how you call this
        /// extension (that is, even if handler is really null).
        /// </remarks>
        /// <typeparam name="TEventArgs">The type of the event args.</typeparam>
        /// <param name="handler">The event.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <typeparamref name="TEventArgs"/> instance containing the event data.</param>
        internal static void RaiseEvent<TEventArgs>(this EventHandler<TEventArgs> handler, object sender, TEventArgs args)
        {
            // The null check makes calls through an event field with no subscribers safe. The
            // delegate is passed by value, so a subscriber removed after the call begins will
            // still be invoked.
            if (handler != null) handler(sender, args);
        }

        /// <summary>
        /// Raises the specified EventArgs event. This method allows the
        /// caller to write handler.RaiseEvent(this) and avoid passing through
        /// an extra empty event args parameter, for EventHandler&lt;TEventArgs&gt;-
        /// types.
        /// </summary>
        /// <param name="handler">The event.</param>
        /// <param name="sender">The sender.</param>
        /// <remarks>
        /// As with all event handlers, if there are no subscribers, the result of
        /// evaluating this method is "handler == null", e.g. no event raised. As this
        /// is an extension method, this check is made regardless of how you call this
        /// extension (that is, even if handler is really null).
        /// </remarks>
        internal static void RaiseEvent(this EventHandler<EventArgs> handler,
            object sender)
        {
            // EventArgs.Empty is a shared instance, so handlers must not depend on a new object
            // for each call.
            if (handler != null) handler(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the specified EventArgs event. This method allows the
        /// caller to write handler.RaiseEvent(this) and avoid passing through
        /// an extra empty event args parameter, for raw EventHandler-types.
        /// </summary>
        /// <param name="handler">The event.</param>
        /// <param name="sender">The sender.</param>
        /// <remarks>
        /// As with all event handlers, if there are no subscribers, the result of
        /// evaluating this method is "handler == null", e.g. no event raised. As this
        /// is an extension method, this check is made regardless of how you call this
        /// extension (that is, even if handler is really null).
        /// </remarks>
        internal static void RaiseEvent(this EventHandler handler, object sender)
        {
            // Same behavior as the generic version, for plain EventHandler delegates.
            if (handler != null) handler(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the specified PropertyChanged event. The PropertyChanged event is
        /// the way in which derived classes implementing INotifyPropertyChanged notify
        /// the UI and/or WPF of bound property name changes, which is crucial to the
        /// functioning of the application and WPF when data binding (and is the most
        /// common case for this particular extension).
        /// </summary>
        /// <remarks>
        /// As with all event handlers, if there are no subscribers, the result of
        /// evaluating this method is "handler == null", e.g. no event raised. As this
        /// is an extension method, this check is made regardless of how you call this
        /// extension (that is, even if handler is really null).
        /// </remarks>
        /// <param name="handler">A reference to the event.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        internal static void RaiseEvent(this PropertyChangedEventHandler handler,
            object sender, PropertyChangedEventArgs args)
        {
            // The caller's arguments are passed on unchanged; no new PropertyChangedEventArgs is
            // created.
            if (handler != null)
                handler(sender, args);
        }

        /// <summary>
        /// Raises the specified PropertyChanged event. This method allows callers to write
        /// the shorthand form (e.g. handler.RaiseEvent(this, "Name") rather than create the
        /// PropertyChangedEventArgs manually), a small but helpful syntactic detail that
        /// many different places in the code use.
        /// </summary>
        /// <remarks>
        /// As with all event handlers, if there are no subscribers, the result of
        /// evaluating this method is "handler == null", e.g. no event raised. As this
        /// is an extension method, this check is made regardless of how you call this
        /// extension (that is, even if handler is really null).
        /// </remarks>
        /// <param name="handler">A reference to the event.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="propertyName">Name of the property.</param>
        internal static void RaiseEvent(this PropertyChangedEventHandler handler,
            object sender, string propertyName)
        {
            // A new arguments object is created for every raise, even when the property name
            // repeats.
            if (handler != null)
                handler(sender, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the specified event. Generally these are events that are raised
        /// against ObservableCollections that contain types bound to controls
        /// in WPF, but some code can also leverage this on it's own.
        /// </summary>
        /// <remarks>
        /// As with all event handlers, if there are no subscribers, the result of
        /// evaluating this method is "handler == null", e.g. no event raised. As this
        /// is an extension method, this check is made regardless of how you call this
        /// extension (that is, even if handler is really null).
        /// </remarks>
        /// <param name="handler">The event handler reference.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        internal static void RaiseEvent(this System.Collections.Specialized.NotifyCollectionChangedEventHandler handler,
            object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            // The collection change arguments are passed straight to the handler.
            if (handler != null)
                handler(sender, args);
        }
    }
}
