/*
 * An exception whose constructor records the given window on the application's shared
 * ExceptionService, so a later ErrorHandle call shows its page there.
 */
using System;
using System.Windows;

namespace TelvoZo.Components
{
    public class HandlerException : Exception
    {
        public HandlerException(Window window, string message) : base(message)
        {
            App.exceptionService.SetExceptionWindow(window);
        }
    }
}
