/*
 * Defines ControlType, the kinds of property control (integer, double, boolean, command, multiple
 * choice or custom), and an interface for UI controls exposing an IBasePropertyControl through
 * Property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Models
{
    public enum ControlType
    {
        Integer,
        Double,
        Boolean,
        Command,
        MultipleChoice,
        Custom
    }
}

namespace RenreVia.UI
{
    public interface IPropertyControllingControl
    {
        IBasePropertyControl Property { get; }
    }
}
