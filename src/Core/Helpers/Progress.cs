/*
 * Hands each reported value straight to the callback given to the constructor, on the calling
 * thread; with a null callback, Report does nothing.
 */
using System;

namespace CyteNor.Core.Helpers
{
    public class Progress<T> : IProgress<T>
    {
        private Action<T> _reportAction;

        public Progress(Action<T> reportAction)
        {
            _reportAction = reportAction;
        }

        public void Report(T value)
        {
            if (_reportAction != null)
            {
                _reportAction(value);
            }
        }
    }
}
