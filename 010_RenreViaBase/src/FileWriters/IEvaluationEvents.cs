/*
 * Raises an event carrying a bool whenever the evaluating state changes.
 */
using System;
namespace RenreVia.Base.FileWriters
{
    public interface IEvaluationEvents
    {
        event EventHandler<GenericEventArgs<bool>> EvaluatingChanged;
    }
}
