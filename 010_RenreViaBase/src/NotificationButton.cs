using System;

namespace RenreVia.Base
{
    /// <summary>
    /// A button shown on a notification: its caption and what pressing it does.
    /// </summary>
    public class NotificationButton
    {
        public NotificationButton(string buttonText, Action buttonPress)
        {
            ButtonText = buttonText;
            ButtonPress = buttonPress ?? (() => { });
        }

        public string ButtonText { get; }

        public Action ButtonPress { get; }
    }
}
