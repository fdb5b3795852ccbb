/*
 * An EventArgs that carries one string, set once by the constructor.
 */
using System;

namespace FenroRa
{
    public class StringEventArgs : EventArgs
    {
        public readonly string String;
        public StringEventArgs(string String)
        {
            this.String = String;
        }
    }
}
