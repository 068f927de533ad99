using System;

namespace JaldeLor
{
    /// <summary>
    /// Container for the plug-in's exception types. ShowModal treats warning and error alike,
    /// showing the message without rethrowing; message exceptions are rethrown.
    /// </summary>
    class MyExceptions
    {
        public MyExceptions()
        {
        }

        public class MyMessageException : Exception
        {
            public MyMessageException(string message)
                               : base(message)
            {
            }
        }
        public class MyWarningException : Exception
        {
            public MyWarningException(string message)
                               : base(message)
            {
            }
        }
        public class MyErrorException : Exception
        {
            public MyErrorException(string message)
                               : base(message)
            {
            }
        }
    }
}
