/*
 * Holds a raw pixel format code and bit count, and unpacks the code into a four-character string,
 * taking the lowest byte first.
 */
using System;

namespace PInvoke.Pelrolia
{
 public class RawFormat
 {
  public UInt32 NFourCc { get; set; }
  public string FourCC { get; }
  public UInt32 Bits { get; set; }

  public RawFormat(UInt32 nFourCc, UInt32 bits)
  {
   NFourCc = nFourCc;
   Bits = bits;
   string fourCc = "";
   for (int i = 0; i != 4; ++i)
   {
    fourCc = fourCc + (char)(nFourCc & 0xff);
    nFourCc /= 256;
   }
   FourCC = fourCc;
  }
 }
}
