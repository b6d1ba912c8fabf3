using RenreVia.Base.Interfaces;

namespace RenreVia.ViewModels
{
    /// <summary>
    /// A plain name in a toolbar combo (zoom levels, preset targets).
    /// </summary>
    public class NamedItem : INamed
    {
        public NamedItem(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
