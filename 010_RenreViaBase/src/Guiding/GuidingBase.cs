/*
 * Tracks the guider's connection, guide state and settle state, and raises PropertyChanged with
 * the property name whenever one of them actually changes. Connect and Disconnect wrap the
 * subclass's ConnectImpl and DisconnectImpl and update IsConnected around them. Subclasses drive
 * State, SettleState and SettlingInfo through their protected setters, and call ConnectionLost
 * when the device drops. IsConnected has a private setter, so subclasses can change it only
 * through Connect, Disconnect or ConnectionLost. Dispose calls the overridable Dispose(true),
 * which does nothing here, and then suppresses finalization.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.Guiding
{
    public abstract class GuidingBase : IGuidingImplementation, IDisposable, INotifyPropertyChanged
    {
        private GuideState _state;
        
        public abstract string ApplicationName { get; }

        private bool _isConnected;

        protected abstract bool DisconnectImpl();
        protected abstract bool ConnectImpl();
        private SettleState _settleState;
        private string _settlingInfo;

        public abstract void Dither(float ditherPixels, bool raOnly, float settledPixelOffset, float minSettle, float maxSettle);

        public abstract Task<bool> EnsureGuiding(CancellationToken cancellationToken);

        public abstract Task<bool> StopGuiding(CancellationToken cancellationToken);

        public SettleState SettleState
        {
            get
            {
                return _settleState;
            }

            protected set
            {
                // Setting the current value does nothing, so listeners and the log only see real
                // transitions.
                if (value == _settleState)
                {
                    return;
                }

                _settleState = value;
                Logger.Info($"Guiding SettleState changed to {_settleState}");
                OnPropertyChanged();
            }
        }

        public string SettlingInfo
        {
            get { return _settlingInfo;  }
            protected set
            {
                if (value == _settlingInfo)
                {
                    return;
                }

                _settlingInfo = value;
                OnPropertyChanged();
            }
        }

        public bool Disconnect()
        {
            // IsConnected is cleared before DisconnectImpl runs, and State is reset to Unknown
            // afterwards whatever DisconnectImpl returns, so a failed disconnect still reports the
            // guider as disconnected.
            IsConnected = false;
            var ret = DisconnectImpl();
            State = GuideState.Unknown;
            return ret;
        }

        public bool Connect()
        {
            bool ret = ConnectImpl();
            // A failed ConnectImpl leaves IsConnected as it was and only returns false.
            if (ret)
            {
                IsConnected = true;
            }
            return ret;
        }

        public GuideState State
        {
            get => _state;
            protected set
            {
                if (value == _state)
                {
                    return;
                }

                _state = value;
                Logger.Info($"Guiding GuideState changed to {_state}");
                OnPropertyChanged();
            }
        }

        public bool IsConnected
        {
            get => _isConnected;
            private set
            {
                if (value == _isConnected)
                {
                    return;
                }

                _isConnected = value;
                Logger.Info($"Guiding Connection state changed to {_isConnected}");
                OnPropertyChanged();
            }
        }


        public virtual event PropertyChangedEventHandler PropertyChanged;

        [Annotations.NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The property name comes from CallerMemberName, so a call with no argument inside a
            // setter reports that setter's property.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Should be called by drivers when they detect the connection to the device has been lost
        /// so RenreVia can update state and restart the connection where appropriate
        /// </summary>
        protected void ConnectionLost()
        {
            // Unlike Disconnect, this sets State to Stopped rather than Unknown, also resets
            // SettleState, and does not call DisconnectImpl.
            IsConnected = false;
            this.State = GuideState.Stopped;
            this.SettleState = SettleState.Unknown;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

}
