/*
 * Adapts a late-bound filter wheel object to IFilterWheel by forwarding each member through
 * dynamic dispatch, so the wheel's concrete type need not be known when compiling.
 */
namespace RenreVia.WheelProxy.ASCOM
{
    class WheelDispatchProxy : global::ASCOM.Interface.IFilterWheel
    {
        /// <summary>
        /// Every call is resolved by name at runtime, so a wheel lacking a member fails only when
        /// that member is used.
        /// </summary>
        private readonly object _wheel;

        public WheelDispatchProxy(object oWheel)
        {
            this._wheel = oWheel;
        }

        #region IFilterWheel Members

        public void SetupDialog()
        {
            ((dynamic)_wheel).SetupDialog();
        }

        public bool Connected
        {
            get
            {
                return ((dynamic)_wheel).Connected;
            }
            set
            {
                ((dynamic)_wheel).Connected = value;
            }
        }

        public int[] FocusOffsets
        {
            get { return ((dynamic)_wheel).FocusOffsets; }
        }

        public short Position
        {
            get
            {
                return ((dynamic)_wheel).Position;
            }
            set
            {
                ((dynamic)_wheel).Position = value;
            }
        }

        public string[] Names
        {
            get { return ((dynamic)_wheel).Names; }
        }

        #endregion
    }
}
