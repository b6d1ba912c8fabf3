/*
 * Identifies seven kinds of file dialog, such as test images, darks, flats or scripts.
 */
using RenreVia.Base.Interfaces;

namespace RenreVia.Base
{
    public enum FileDialogType
    {
        TestImages,
        VirtualCamera,
        Darks,
        Flats,
        Script,
        Sequencer,
        SequenceWizard,
    }
}
