/*
 * Exception for launcher failures that carries a BM5LauncherExceptionType in Type, so callers can
 * branch on the category rather than on the message text.
 */
using System;

namespace sylevo.bookmaker5.BM5Launcher
{
    public class BM5LauncherException : Exception
    {
        public BM5LauncherExceptionType Type
        {
            get; private set;
        }
        /// <summary>
        /// Each constructor mirrors an Exception constructor and only adds the Type.
        /// </summary>
        public BM5LauncherException(BM5LauncherExceptionType type)
        {
            Type = type;
        }
        public BM5LauncherException(BM5LauncherExceptionType type, string message) : base(message)
        {
            Type = type;
        }
        public BM5LauncherException(BM5LauncherExceptionType type, string message, Exception innerException) : base(message, innerException)
        {
            Type = type;
        }
    }
}
