/*
 * Three exception types nested in MyExceptions that take only a message and differ only by type,
 * so a catch clause can tell message, warning and error apart.
 */
using System;

namespace JaldeLor
{
    class MyExceptions
    {
        public class MyMessageException : Exception
        {
            public MyMessageException(string message) : base(message)
            { }
        }

        public class MyWarningException : Exception
        {
            public MyWarningException(string message) : base(message)
            { }
        }

        public class MyErrorException : Exception
        {
            public MyErrorException(string message) : base(message)
            { }
        }
    }
}
