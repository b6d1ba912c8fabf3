/*
 * Shows one NotificationMessage at a time through bindable properties that raise PropertyChanged.
 * DisplayMessage stores the message with its expiry time, and a one-second DispatcherTimer calls
 * Update while a message is current, so the %REMAIN% countdown refreshes and the message hides
 * once it expires. UpdateUI copies the message into text, link, colour, button and Height
 * properties, and a null message collapses Height to 0. A message is cleared by the close command,
 * by expiry or by one of its buttons. HideMessage runs the message's ClosedCallback, but a button
 * press does not.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using RenreVia.Base;

namespace RenreVia.UI
{
    public class NotificationViewModel : INotifyPropertyChanged
    {
        private string _message;
        private ICommand _button1Command;
        private Visibility _button1Visibility;
        private string _button1Text;
        private ICommand _button2Command;
        private Visibility _button2Visibility;
        private string _button2Text;
        private Color _backgroundColourLower;
        private Visibility _closeBoxVisibility;
        private ICommand _closeCommand;
        /// <summary>
        /// Message being shown, or null when the notification is hidden; the timer only refreshes
        /// while this is set.
        /// </summary>
        private NotificationMessage _currentMessage;
        private int _height;
        private Color _backgroundColourTop;
        /// <summary>
        /// Both times are UTC, so local clock changes such as daylight saving do not shift the
        /// expiry.
        /// </summary>
        private DateTime _displayTime;
        private DateTime _expiryTime;
        private string _link1Text;
        private string _link1;
        private string _link2Text;
        private string _link2;
        private string _separator;
        private string _finalText;

        /// <summary>
        /// DispatcherTimer ticks on the dispatcher of the thread that creates it, so the view model
        /// must be built on the UI thread. The timer is started here and is never stopped by this
        /// class.
        /// </summary>
        public NotificationViewModel()
        {
            Button1Visibility = Visibility.Collapsed;
            Button2Visibility = Visibility.Collapsed;
            CloseCommand = new LambdaCommand((o) => true, (o) => HideMessage());
            var dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += DispatcherTimerOnTick;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();
        }

        private void DispatcherTimerOnTick(object sender, EventArgs eventArgs)
        {
            if (_currentMessage != null)
                Update();
        }

        /// <summary>
        /// A null message leaves the old times untouched and just hides the notification, without
        /// calling the previous message's ClosedCallback. For example, VisibleFor of 10 seconds
        /// sets the expiry to display time plus 10 seconds.
        /// </summary>
        public void DisplayMessage(NotificationMessage message)
        {
            if (message != null)
            {
                _displayTime = DateTime.UtcNow;
                _expiryTime = _displayTime + message.VisibleFor;
            }
            _currentMessage = message;
            Update();
        }

        /// <summary>
        /// Goes negative once the expiry has passed, which is what Update uses to hide the message.
        /// </summary>
        public TimeSpan RemainingTimeSpan()
        {
            return this._expiryTime - DateTime.UtcNow;
        }
        
        private void Update()
        {
            var m = this._currentMessage;
            // A tick 10.4 s after a 10 s message was displayed sees -0.4 s and hides it, which
            // runs ClosedCallback. The null check keeps a hidden notification from being hidden
            // again.
            if (RemainingTimeSpan().TotalSeconds < 0 && m != null)
            {
                HideMessage();
                return;
            }

            UpdateUI(m);
        }

        

        private void UpdateUI(NotificationMessage message)
        {
            if (message == null)
            {
                this.Height = 0;
                return;
            }

            // The custom "hh" format gives only the hours part of the TimeSpan, so 1 minute 5
            // seconds shows as "00:01:05" and whole days are dropped.
            var timeKey = message.MessageText.Replace("%REMAIN%",
                this.RemainingTimeSpan().ToString("hh\\:mm\\:ss"));
            SetupMessage(timeKey);

            CloseBoxVisibility = message.ShowCloseBox ? Visibility.Visible : Visibility.Collapsed;

            // An unknown status throws after the text and close box have already been updated.
            switch (message.Status)
            {
                case NotificationStatus.Good:
                    BackgroundColourTop = Color.FromRgb(220, 255, 220);
                    BackgroundColourLower = Colors.PaleGreen;
                    break;
                case NotificationStatus.Warning:
                    BackgroundColourTop = Colors.LightGoldenrodYellow;
                    BackgroundColourLower = Colors.Khaki;
                    break;
                case NotificationStatus.Error:
                    BackgroundColourTop = Colors.DarkOrange;
                    BackgroundColourLower = Colors.OrangeRed;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Any shown message uses a fixed height of 28, and only a null message sets it back to
            // 0.
            this.Height = 28;
            
            Button1Visibility = message.Button1 == null ? Visibility.Collapsed : Visibility.Visible;
            if (message.Button1 != null)
            {
                Button1Text = message.Button1.ButtonText;
                // The lambda captures this message, so the command runs this message's action even
                // if another message is displayed later.
                Button1Command = new LambdaCommand((o) => true, (o) => HandleButtonPress(message.Button1.ButtonPress));
            }

            Button2Visibility = message.Button2 == null ? Visibility.Collapsed : Visibility.Visible;
            if (message.Button2 != null)
            {
                Button2Text = message.Button2.ButtonText;
                Button2Command = new LambdaCommand((o) => true, (o) => HandleButtonPress(message.Button2.ButtonPress));
            }
        }

        /// <summary>
        /// Splits a message that contains a Windows path, found by ":\" with the drive letter one
        /// character before it. For "Saved to C:\Logs\a.txt", ":\" is at index 10 and startIndex is
        /// 9. Message becomes "Saved to ", Link1Text and Link1 become "C:\Logs", Link2Text becomes
        /// "a.txt" and Link2 becomes the full path. Everything after the drive letter is treated as
        /// part of the path.
        /// </summary>
        private void SetupMessage(string messageText)
        {
            if (messageText.Contains(":\\"))
            {
                var startIndex = messageText.IndexOf(":\\")-1;

                var parsedMessage = messageText.Substring(startIndex);
                this.Message = messageText.Substring(0, startIndex);

                var file = new System.IO.FileInfo(parsedMessage);

                this.Link1Text = file.DirectoryName;
                this.Link1 = file.DirectoryName;

                // FinalText is not set on this path and keeps whatever value it had before.
                this.Separator = "\\";

                this.Link2Text = file.Name;
                this.Link2 = file.FullName;
                return;
            }
            this.Message = messageText;
            // Only the link texts are cleared here; Link1 and Link2 keep their previous targets.
            this.Link1Text = "";
            this.Link2Text = "";
            this.Separator = "";
            this.FinalText = "";

        }

        /// <summary>
        /// Like every property below, the setter returns early on an equal value, so bindings are
        /// notified only when the value really changes. Height is 0 while hidden and 28 while a
        /// message is shown.
        /// </summary>
        public int Height
        {
            get { return _height; }
            set
            {
                if (value == _height) return;
                _height = value;
                OnPropertyChanged("Height");
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                if (value == _message) return;
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        public string Button1Text
        {
            get { return _button1Text; }
            set
            {
                if (value == _button1Text) return;
                _button1Text = value;
                OnPropertyChanged("Button1Text");
            }
        }

        public Visibility Button1Visibility
        {
            get { return _button1Visibility; }
            set
            {
                if (value == _button1Visibility) return;
                _button1Visibility = value;
                OnPropertyChanged("Button1Visibility");
            }
        }

        public ICommand Button1Command
        {
            get { return _button1Command; }
            set
            {
                // Commands are compared with Equals, so a new command object raises the
                // notification unless its own equality treats it as equal to the old one.
                if (Equals(value, _button1Command)) return;
                _button1Command = value;
                OnPropertyChanged("Button1Command");
            }
        }

        public string Button2Text
        {
            get { return _button2Text; }
            set
            {
                if (value == _button2Text) return;
                _button2Text = value;
                OnPropertyChanged("Button2Text");
            }
        }

        public Visibility Button2Visibility
        {
            get { return _button2Visibility; }
            set
            {
                if (value == _button2Visibility) return;
                _button2Visibility = value;
                OnPropertyChanged("Button2Visibility");
            }
        }

        public ICommand Button2Command
        {
            get { return _button2Command; }
            set
            {
                if (Equals(value, _button2Command)) return;
                _button2Command = value;
                OnPropertyChanged("Button2Command");
            }
        }

        public Color BackgroundColourLower
        {
            get { return _backgroundColourLower; }
            set
            {
                // Color is a struct and Equals compares its channel values, so setting the same
                // colour again raises nothing.
                if (value.Equals(_backgroundColourLower)) return;
                _backgroundColourLower = value;
                OnPropertyChanged("BackgroundColourLower");
            }
        }

        public Color BackgroundColourTop
        {
            get { return _backgroundColourTop; }
            set
            {
                if (value.Equals(_backgroundColourTop)) return;
                _backgroundColourTop = value;
                OnPropertyChanged("BackgroundColourTop");
            }
        }

        public Visibility CloseBoxVisibility
        {
            get { return this._closeBoxVisibility; }
            set
            {
                if (value == _closeBoxVisibility) return;
                _closeBoxVisibility = value;
                OnPropertyChanged("CloseBoxVisibility");
            }
        }

        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                if (Equals(value, _closeCommand)) return;
                _closeCommand = value;
                OnPropertyChanged("CloseCommand");
            }
        }

        public string Link1Text
        {
            get { return _link1Text; }
            set
            {
                if (value == _link1Text) return;
                _link1Text = value;
                OnPropertyChanged("Link1Text");
            }
        }

        public string Link1
        {
            get { return _link1; }
            set
            {
                if (value == _link1) return;
                _link1 = value;
                OnPropertyChanged("Link1");
            }
        }

        public string Link2Text
        {
            get { return _link2Text; }
            set
            {
                if (value == _link2Text) return;
                _link2Text = value;
                OnPropertyChanged("Link2Text");
            }
        }

        public string Link2
        {
            get { return _link2; }
            set
            {
                if (value == _link2) return;
                _link2 = value;
                OnPropertyChanged("Link2");
            }
        }

        public string Separator
        {
            get { return _separator; }
            set
            {
                if (value == _separator) return;
                _separator = value;
                OnPropertyChanged("Separator");
            }
        }

        public string FinalText
        {
            get { return _finalText; }
            set
            {
                if (value == _finalText) return;
                _finalText = value;
                OnPropertyChanged("FinalText");
            }
        }

        /// <summary>
        /// The message is cleared before the action runs, so an action that calls DisplayMessage
        /// with a new message is not wiped out by this method afterwards. ClosedCallback is not
        /// called on this path.
        /// </summary>
        private void HandleButtonPress(Action buttonPress)
        {
            this._currentMessage = null;
            this.UpdateUI(null);
            buttonPress.Invoke();
        }

        public void HideMessage()
        {
            // The field is cleared before the callback runs, so the callback sees no current
            // message and the timer stops refreshing. When nothing is shown, the null-conditional
            // call skips the callback.
            var tMessage = _currentMessage;
            _currentMessage = null;
            tMessage?.ClosedCallback();
            UpdateUI(null);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so a subscriber removed between the null check and
            // the call cannot cause a null reference.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
