using System.Collections.Generic;
using RenreVia.Base;
using RenreVia.Base.Interfaces;

namespace RenreVia.LXMod.LX
{
  /// <summary>
  /// Finds the LX controls in the program's folder: one instance of each class that an assembly
  /// names in its [assembly: LXControlClass(...)] attribute.
  /// </summary>
  internal static class LXControlFactory
  {
    public static List<ILXControl> GetAvailableControls()
    {
      return new InterfaceFactory<ILXControl, LXControlClassAttribute>().Execute();
    }
  }
}
