// Stands in for TIS.Imaging.VCDSwitchProperty: an on/off setting (also the auto switches).
namespace TIS.Imaging
{
    public class VCDSwitchProperty : VCDInterface
    {
        private bool _switch;

        public VCDSwitchProperty(bool value)
        {
            _switch = value;
        }

        public bool Switch
        {
            get => _switch;
            set
            {
                CheckWritable();
                _switch = value;
            }
        }
    }
}
