using System;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Cameras.ASCOM
{
    /// <summary>
    /// A button whose work is done by the handlers of Executed (the ASCOM driver's setup dialog).
    /// </summary>
    internal class CommandControl : ICommandControl
    {
        public CommandControl(PropertyName name)
        {
            Name = name;
        }

        public override PropertyName Name { get; }

        public override void Execute(IntPtr parentWindowHandle)
        {
            FireExecuted();
        }

        public override bool Available => true;

        public override bool Enabled => true;

        /// <summary>
        /// The handler stops and restarts the preview itself.
        /// </summary>
        public override bool StopPreviewWhenChanging => false;

        public override string ButtonText => Name.DisplayName;

        public override bool IsFromCamera { get; set; }
    }
}
