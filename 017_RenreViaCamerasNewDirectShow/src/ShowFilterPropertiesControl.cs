/*
 * Exposes a PropertyPageSource as a command button: Execute shows the filter's pages, and
 * Available and Enabled both call HasProperties, so each read queries the filter for its page
 * list.
 */
using System.Windows.Forms;

namespace RenreVia.Cameras.NewDirectShow
{
    using RenreVia.Base.PropertyControls;

    public class ShowFilterPropertiesControl : ICommandControl
    {
        private readonly PropertyPageSource _pps;

        public ShowFilterPropertiesControl(PropertyPageSource pps)
        {
            _pps = pps;
        }

        public override PropertyName Name => RenreVia.Base.ControlNames.FilterOptions;

        /// <summary>
        /// The handle argument is not passed on; the page frame uses the owner handle given to the
        /// PropertyPageSource.
        /// </summary>
        public override void Execute(System.IntPtr parentWindowHandle)
        {
            _pps.ShowPage();
        }

        public override bool IsFromCamera { get; set; }

        public override bool Available => _pps.HasProperties;

        public override bool Enabled => _pps.HasProperties;

        public override bool StopPreviewWhenChanging => false;

        public override string ButtonText => RenreVia.Base.ControlNames.Show.DisplayName;
    }
}
