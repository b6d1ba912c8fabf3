/*
 * Triggers a one-shot automatic adjustment on the camera by writing 'Once' to an enumeration
 * feature. It then blocks until the camera changes the value or five seconds pass. Available
 * requires the feature to be readable, and Enabled requires it to be writable.
 */
using System.Diagnostics;
using System.Threading;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.Basler.FeatureControl;

namespace RenreVia.Cameras.Basler.PropertyControls
{
    internal class OnceEnumerationCommandProperty : ICommandControl
    {
        private readonly EnumFeature _mainFeature;
        private const int OnceTimeoutMs = 5000;


        public OnceEnumerationCommandProperty(PropertyName name, EnumFeature mainFeature)
        {
            Name = name;

            _mainFeature = mainFeature;
        }


        /// <summary>
        /// Every check queries the device on each read, so availability follows camera state; a
        /// null feature, which the factory returns on failure, makes the command unavailable.
        /// </summary>
        public override bool Available => _mainFeature != null &&
                                          _mainFeature.IsAvailable &&
                                          _mainFeature.IsImplemented &&
                                          _mainFeature.IsReadable;

        public override PropertyName Name { get; }

        public override bool Enabled =>
            _mainFeature != null &&
            _mainFeature.IsImplemented &&
            _mainFeature.IsAvailable &&
            _mainFeature.IsWritable;

        public override bool StopPreviewWhenChanging => false;

        public override string ButtonText => "Adjust";


        public override bool IsFromCamera { get; set; }

        public override void Execute(System.IntPtr parentWindowHandle)
        {
            // If the device rejects the write, Execute throws here and FireExecuted is not called.
            _mainFeature.Value = "Once";
            // The camera sets the feature back from Once when the adjustment is done, which needs
            // frames; without them the wait ends after a few seconds.
            var waited = Stopwatch.StartNew();
            while (_mainFeature.Value == "Once" && waited.ElapsedMilliseconds < OnceTimeoutMs) Thread.Sleep(1);
            // Raised after the wait, whether the camera finished or the timeout passed.
            FireExecuted();
        }
    }
}
