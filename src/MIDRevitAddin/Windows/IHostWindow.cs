/*
 * Disposable window contract exposing a Closed event that owners can observe.
 */
using System;

namespace MIDRevitAddin.Windows
{
    internal interface IHostWindow : IDisposable
    {
        event EventHandler Closed;
    }
}
