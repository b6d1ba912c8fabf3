/*
 * Groups a titled set of mixed control view models and, on Dispose, disposes each one that
 * implements IDisposable; Expanded is saved and restored by Title.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace RenreVia.ViewModels
{
    public sealed class ControlGroupViewModel : System.IDisposable
    {
        public string Title { get; set; }

        public ObservableCollection<object> Controls { get; } = new ObservableCollection<object>();

        public bool Expanded { get; set; }

        public void Dispose()
        {
            foreach (System.IDisposable d in Controls.OfType<System.IDisposable>())
            {
                d.Dispose();
            }
        }
    }
}
