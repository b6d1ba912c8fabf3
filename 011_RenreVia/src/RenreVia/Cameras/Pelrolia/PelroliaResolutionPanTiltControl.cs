/*
 * Keeps the camera's region of interest as a size plus an offset inside the sensor's maximum
 * resolution, writing _cam.ROI whenever either changes. Refresh reloads that maximum for
 * _cam.ESize; the constructor calls it before setting Size, because the size defaults to the
 * maximum.
 */
namespace RenreVia.Cameras.Pelrolia
{
    using System;
    using System.Drawing;
    using PInvoke.Pelrolia;
    using RenreVia.Base.PropertyControls;

    internal class PelroliaResolutionPanTiltControl : IResolutionPanTiltControl
    {
        private readonly PelroliaCam _cam;

        public PelroliaResolutionPanTiltControl(PelroliaCam cam)
        {
            _cam = cam;
            Refresh();
            Size = MaximumSize;
            _offset = Point.Empty;
        }

        public Size MaximumSize { get; private set; }
        public Size MinimumSize { get; private set; }
        public bool CanChangeHeight => true;
        public bool CanChangeWidth => true;

        private Size _size;
        public Size Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
                ValidateOffset();
                _cam.ROI = new Rectangle(_offset, _size);
            }
        }

        private void ValidateOffset()
        {
            // Pulls the offset back so the region fits: with maximum width 4000 and size 3000, an
            // X of 1500 becomes 1000.
            _offset = new Point(Math.Min(_offset.X, MaximumSize.Width - _size.Width),
                                Math.Min(_offset.Y, MaximumSize.Height - _size.Height));
        }

        public bool HasPanTilt => false;

        private Point _offset;
        public Point Offset

        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
                ValidateOffset();
                _cam.ROI = new Rectangle(_offset, _size);
            }
        }
        public void ValidateSize(ref long width, ref long height)
        {
            // Only a 16-pixel floor is applied here; MinimumSize is not consulted.
            width = Math.Max(width, 16);
            height = Math.Max(height, 16);
        }

        public void Refresh()
        {
            var newResolution = _cam.GetResolution(_cam.ESize);

            // MaximumSize starts empty, so the first call takes this branch for any non-empty
            // resolution.
            if (newResolution != MaximumSize)
            {
                MaximumSize = newResolution;
                // A thirty-second of each side with a floor of 128: 4096 x 3072 gives 128 x 128,
                // and 8192 wide gives 256.
                MinimumSize = new Size(Math.Max(128, MaximumSize.Width / 32), Math.Max(128, MaximumSize.Height / 32));
                if (Size.Width > newResolution.Width || Size.Height > newResolution.Height)
                {
                    Size = newResolution;
                }
                // Assigning the field does not write _cam.ROI; the reset offset reaches the camera
                // on the next Size or Offset assignment.
                _offset = Point.Empty;
            }
        }
        public int LoadOrder => 1;
    }
}
