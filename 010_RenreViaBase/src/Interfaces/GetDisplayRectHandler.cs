/*
 * Delegate returning the rectangle currently used for display.
 */
using System.Drawing;
namespace RenreVia.Base.Interfaces
{
    public delegate Rectangle GetDisplayRectHandler();
}
