/*
 * Persisted plate-solving options under the "PlateSolve" prefix. By default a solve is followed by
 * sync and recenter, images are downsampled, and the focal length of 500 is ignored.
 */
namespace RenreVia.Base.SimpleSettings
{
    public class PlateSolveSettings : SimpleSettings<PlateSolveSettings>
    {
        public PostSolveActions PostSolveAction { get; set; } = PostSolveActions.SyncAndRecenter;

        public int PreferredEngine { get; set; }

        public bool FocalLengthFromAscom { get; set; }

        public bool Downsample { get; set; } = true;

        public string SolverLocation { get; set; } = "";

        public bool ConvertToEightBit { get; set; }

        protected override string GetPrefix() => "PlateSolve";

        public int Sigma { get; set; } = 50;

        public int FocalLength { get; set; } = 500;

        public bool IgnoreFocalLength { get; set; } = true;
    }
}
