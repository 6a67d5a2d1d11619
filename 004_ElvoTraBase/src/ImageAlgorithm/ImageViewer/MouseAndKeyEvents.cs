using System;
using System.Windows;
using System.Windows.Input;

namespace ElvoTra.Base
{
    /// <summary>
    /// The mouse state of one input event: the position in display pixels (null when unknown), the
    /// buttons and the wheel direction.
    /// </summary>
    public record MouseEvents(PixelIndex Position, bool RightWasPressed, bool MiddleIsDown, bool WheelTurnedUp, bool WheelTurnedDown);

    /// <summary>
    /// The key of one input event, null when the event came from the mouse.
    /// </summary>
    public record KeyEvents(Key? KeyDown);

    /// <summary>
    /// One user input; a receiver that acts on it sets Handled.
    /// </summary>
    public record MouseAndKeyEvents(MouseEvents MouseEvents, KeyEvents KeyEvents)
    {
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Turns the mouse and key events of an element into MouseAndKeyEvents.
    /// </summary>
    public class MouseAndKeyEventsHandler
    {
        private readonly FrameworkElement element;

        public event Action<MouseAndKeyEvents> OnUserInput;

        public MouseAndKeyEventsHandler(FrameworkElement aElement)
        {
            element = aElement;
            element.MouseMove += (s, e) => send(e, false, 0);
            element.MouseDown += (s, e) => send(e, e.ChangedButton == MouseButton.Right, 0);
            element.MouseUp += (s, e) => send(e, false, 0);
            element.MouseWheel += (s, e) => send(e, false, e.Delta);
            element.KeyDown += (s, e) => OnUserInput?.Invoke(new MouseAndKeyEvents(mouseEvents(null, false, 0), new KeyEvents(e.Key)));
        }

        private void send(MouseEventArgs e, bool aRightWasPressed, int aWheelDelta)
        {
            var events = new MouseAndKeyEvents(mouseEvents(e, aRightWasPressed, aWheelDelta), new KeyEvents(null));
            OnUserInput?.Invoke(events);
            e.Handled = events.Handled;
        }

        private MouseEvents mouseEvents(MouseEventArgs e, bool aRightWasPressed, int aWheelDelta)
        {
            var position = e?.GetPosition(element) ?? Mouse.GetPosition(element);
            return new MouseEvents(new PixelIndex((int)position.X, (int)position.Y), aRightWasPressed,
                Mouse.MiddleButton == MouseButtonState.Pressed, aWheelDelta > 0, aWheelDelta < 0);
        }
    }
}
