using System;

namespace RenreVia.Base
{
    /// <summary>
    /// A LambdaCommand that also carries the text shown on the button that runs it.
    /// </summary>
    public class NamedLambdaCommand : LambdaCommand
    {
        public NamedLambdaCommand(Func<object, bool> canExecute, Action<object> execute, string name)
            : base(canExecute, execute)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
