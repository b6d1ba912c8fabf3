/*
 * A command control whose Execute runs a delegate given at construction, with optional
 * availability from another delegate.
 */
using System;

namespace RenreVia.Base.PropertyControls
{
    public class LambdaCommandControl : ICommandControl
    {
        private readonly Action _action;
        public LambdaCommandControl(Action action, PropertyName name, string buttonText, bool stopPreview = false)
        {
            Name = name;
            ButtonText = buttonText;
            // Preview stopping is fixed at construction and is off unless asked for.
            StopPreviewWhenChanging = stopPreview;
            _action = action;
        }

        public override PropertyName Name { get; }

        public override void Execute(nint parentWindowHandle)
        {
            // The window handle is not used; only the stored action runs.
            _action();
        }

        /// <summary>
        /// Available when no AvailableSource is set; otherwise the delegate is called on each read.
        /// </summary>
        public override bool Available => AvailableSource == null || AvailableSource.Invoke();

        public override bool Enabled => true;

        public override bool IsFromCamera { get; set; }

        public override bool StopPreviewWhenChanging { get; }

        public override string ButtonText { get; }
        public Func<bool> AvailableSource { get; set; }
    }
}
