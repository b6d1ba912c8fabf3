// Stand-in for NBug.Exceptions (NBug crash reporter): a report asked for by the program goes nowhere.
using System;

namespace NBug
{
    public static class Exceptions
    {
        public static void Report(Exception exception)
        {
            Settings.Process(exception);
        }
    }
}
