/*
 * Contract for a guiding backend that notifies property changes: connect and disconnect, report
 * guide and settle state, dither with settle limits, and start or stop guiding asynchronously
 * under a cancellation token.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
namespace RenreVia.Base.Guiding
{
    public interface IGuidingImplementation : IDisposable, INotifyPropertyChanged
    {
        bool IsConnected { get; }
        GuideState State { get; }
        SettleState SettleState { get; }
        string SettlingInfo { get; }
        string ApplicationName { get; }
        bool Disconnect();
        bool Connect();
        void Dither(float ditherPixels, bool raOnly,
            float settledPixelOffset, float minSettle,
            float maxSettle);
        Task<bool> EnsureGuiding(CancellationToken cancellationToken);
        Task<bool> StopGuiding(CancellationToken cancellationToken);
    }
}
