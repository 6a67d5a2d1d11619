/*
 * Works out the drag effect from the Ctrl and Shift keys and starts drags whose payload and
 * floating preview come from DropInfo<T>. RegisterDragStart keeps the press position in a variable
 * shared by its two lambdas, so each element gets its own state. A drag starts only after a
 * left-button move past the system drag distance. StartDragAndDispose blocks until the drop ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElvoTra.Base
{
    public class DragDropHelper
    {
        /// <summary>
        /// Ctrl+Shift gives Link, Shift alone gives Move, Ctrl alone gives Copy, and no modifier
        /// gives Default. The order of the checks matters: once Ctrl+Shift has returned, the third
        /// block only runs when Shift is up.
        /// </summary>
        public static DragDropTypes GetCurrentDragDropType()
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    return DragDropTypes.Link;
                }
            }
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    return DragDropTypes.Move;
                }
            }
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                {
                    return DragDropTypes.Copy;
                }
            }
            return DragDropTypes.Default;
        }

        /// <summary>
        /// With no modifier, the Default type becomes Copy when CopyIsDefault is true and Move when
        /// it is false. Setting Handled keeps WPF from replacing the chosen effect.
        /// </summary>
        public static void DragOverMoveCopyLink(DragEventArgs e, bool CopyIsDefault = true)
        {
            var type = GetCurrentDragDropType();
            if (CopyIsDefault)
            {
                if (type == DragDropTypes.Link)
                    e.Effects = DragDropEffects.Link;
                else if (type == DragDropTypes.Move)
                    e.Effects = DragDropEffects.Move;
                else
                    e.Effects = DragDropEffects.Copy;
            }
            else
            {
                if (type == DragDropTypes.Link)
                    e.Effects = DragDropEffects.Link;
                else if (type == DragDropTypes.Copy)
                    e.Effects = DragDropEffects.Copy;
                else
                    e.Effects = DragDropEffects.Move;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Any exception is logged at Error level and swallowed, so the caller goes on as if the
        /// action had finished.
        /// </summary>
        public static void CatchAndShowException(Action aAction)
        {
            try
            {
                aAction.Invoke();
            }
            catch(Exception ex)
            {
                Logger.Log("Drag Drop Error: " + ex.ToString(), LogLevel.Error);
            }
        }

        /// <summary>
        /// DoDragDrop runs inside and blocks until the drop ends. When the call returns, the
        /// preview window has already been closed.
        /// </summary>
        public static void StartDragAndDispose<T>(FrameworkElement aView, T aData, DragDropEffects aDropEffects = DragDropEffects.Move) where T : class
        {
            var dropInfo = new DropInfo<T>(aView, aData);
            dropInfo.StartDragAndDispose(aDropEffects);
        }

        public static void RegisterDragStart<T>(FrameworkElement aView, Func<T> aDataCallback) where T : class
        {
            // This is null until the left button is pressed, and it is cleared again after each
            // drag attempt. A move without a prior press therefore never starts a drag.
            Point? startPoint = null;
            aView.PreviewMouseLeftButtonDown += (s, e) =>
            {
                startPoint = e.GetPosition(null);
            };
            aView.PreviewMouseMove +=
                (s2, e2) =>
                {
                    if (!startPoint.HasValue)
                    {
                        return;
                    }
                    var mousePos = e2.GetPosition(null);
                    var diff = startPoint.Value - mousePos;
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                         Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        // Past the threshold, a move without the left button still clears
                        // startPoint, so a new press is needed.
                        if (e2.LeftButton == MouseButtonState.Pressed)
                        {
                            var data = aDataCallback.Invoke();
                            // When the callback returns null, no drag starts and the press is
                            // forgotten.
                            if(data == null)
                            {
                                startPoint = null;
                                return;
                            }
                            DragDropHelper.StartDragAndDispose(aView, data);
                            e2.Handled = true;
                        }
                        startPoint = null;
                    }
                };
        }
    }
}
