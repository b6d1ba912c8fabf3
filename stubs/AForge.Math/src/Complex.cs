// Stands in for AForge.Math.Complex (AForge.Math.dll): a complex number of doubles.
namespace AForge.Math
{
    /// <summary>
    /// Unlike AForge's Complex, this stub has no arithmetic operators.
    /// </summary>
    public struct Complex
    {
        public double Re;
        public double Im;

        public Complex(double re, double im)
        {
            Re = re;
            Im = im;
        }

        public static Complex Zero => new Complex(0, 0);

        public double Magnitude => System.Math.Sqrt(Re * Re + Im * Im);

        public double Phase => System.Math.Atan2(Im, Re);

        public override string ToString() => $"{Re} + {Im}i";
    }
}
