/*
 * Delegate type held in ICaptureProvider.RequestDisplayRectangleCallback; it takes no arguments
 * and returns a Rectangle.
 */
namespace RenreVia.Interfaces
{
	public delegate System.Drawing.Rectangle GetDisplayRectHandler();
}
