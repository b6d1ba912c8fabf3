/*
 * Pairs a frame transform with its display name, an optional settings control and a Visible flag
 * that only the constructor or a subclass can change.
 */
using System.Windows.Forms;
using RenreVia.Interfaces;
using RenreVia.UI.Reticules;

namespace RenreVia.Models
{
    public class TransformModel
    {
        public TransformModel(string name, IFrameTransform transform, UserControl control = null, bool visible = true)
        {
            Name = name;
            Transform = transform;
            UIControl = control;
            Visible = visible;
        }

        public string Name { get; set; }

        public bool Visible { get; protected set; }

        public IFrameTransform Transform { get; private set; }

        public UserControl UIControl { get; private set; }
    }
}
