using System.Threading;
using RenreVia.Base.PropertyControls;
using RenreVia.Cameras.Basler.FeatureControl;

namespace RenreVia.Cameras.Basler.PropertyControls
{
    /// <summary>
    /// Command that starts a one-shot automatic adjustment by setting an enumeration feature to
    /// "Once".
    /// </summary>
    internal class OnceEnumerationCommandProperty : ICommandControl
    {
        private readonly EnumFeature _mainFeature;


        public OnceEnumerationCommandProperty(PropertyName name, EnumFeature mainFeature)
        {
            Name = name;

            _mainFeature = mainFeature;
        }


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
            _mainFeature.Value = "Once";
            while (_mainFeature.Value == "Once") Thread.Sleep(1);
            FireExecuted();
        }
    }
}
