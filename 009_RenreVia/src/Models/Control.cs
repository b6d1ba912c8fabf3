/*
 * Wraps a property control together with the application so callers can work with the control's
 * name, kind, limits and value. Value reads and writes, and the Automatic setter, are run through
 * the application's RunSyncInUIThread. The kind is picked by testing which control interface the
 * wrapped object implements. Incoming values are converted to match that kind before they are
 * written. Optional members are looked up with RespondsTo first, and missing ones fall back to
 * null, false or 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RenreVia.Base;
using RenreVia.Base.PropertyControls;

namespace RenreVia.Models;

public class Control
{
    private readonly IBasePropertyControl _propertyControl;
    private readonly Application _application;

    public override string ToString()
    {
        return Name;
    }

    internal Control(IBasePropertyControl propertyControl, Application application)
    {
        _propertyControl = propertyControl;
        _application = application;
    }

    public string Name => _propertyControl.Name.CanonicalName;

    public string DisplayName => _propertyControl.Name.DisplayName;

    public CommonPropertyIDs Id => _propertyControl.Id;

    public bool Available => _propertyControl.Available;

    public IBasePropertyControl RawControl => _propertyControl;

    /// <summary>
    /// The first matching case wins, so an object implementing both a double interface and the
    /// discrete-value interface reports Double. Any control matching none of the listed interfaces
    /// reports Custom.
    /// </summary>
    public ControlType Type
    {
        get
        {
            switch (_propertyControl)
            {
                case IDoublePropertyControl _:
                case IDoubleReadOnlyPropertyControl _:
                    return ControlType.Double;
                case IDiscreteValuePropertyControl _:
                    return ControlType.MultipleChoice;
                case IIntPropertyControl _:
                case IIntReadOnlyPropertyControl _:
                    return ControlType.Integer;
                case ICommandControl _:
                    return ControlType.Command;
                default:
                    return ControlType.Custom;
            }
        }
    }

    /// <summary>
    /// Only the two read-only interfaces count here; every other control, including commands and
    /// multiple-choice ones, is treated as writable.
    /// </summary>
    public bool ReadOnly => _propertyControl is IIntReadOnlyPropertyControl || _propertyControl is IDoubleReadOnlyPropertyControl;

    public dynamic Value
    {
        get => _application.RunSyncInUIThread<object>(() => ((dynamic)_propertyControl).Value);
        // The ReadOnly check runs before any UI-thread call, so a rejected write never reaches the
        // wrapped control.
        set
        {
            if (ReadOnly)
            {
                throw new ReadOnlyException();
            }

            _application.RunSyncInUIThread<object>(() => ((dynamic)_propertyControl).Value = Cast(value));
        }
    }

    /// <summary>
    /// Converts by the current Type. For example, setting 3.7 on an Integer control becomes
    /// (int)3.7 = 3, and an int 0 on a Boolean kind becomes false. Multiple-choice values must
    /// already be strings, or the runtime cast fails. Command and Custom values pass through
    /// unchanged.
    /// </summary>
    private dynamic Cast(dynamic value)
    {
        switch (Type)
        {
            case ControlType.Integer:
                return (int)value;
            case ControlType.Double:
                return (double)value;
            case ControlType.Boolean:
                return value is bool ? value : (int)value != 0;
            case ControlType.Command:
                return value;
            case ControlType.MultipleChoice:
                return (string)value;
            case ControlType.Custom:
                return value;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }


    public double Minimum => ((dynamic)_propertyControl).Minimum;


    public double Maximum => ((dynamic)_propertyControl).Maximum;


    public List<string> AvailableValues
    {
        get
        {
            if (_propertyControl.RespondsTo("AvailableValues"))
            {
                // Builds a fresh list on each read, so changes to it do not reach the control.
                return new List<string>(((dynamic)_propertyControl).AvailableValues);
            }
            return null;
        }
    }

    public bool AutoAvailable
    {
        get
        {
            if (_propertyControl.RespondsTo("AutoAvailable"))
            {
                return ((dynamic)_propertyControl).AutoAvailable;
            }
            return false;
        }
    }

    public bool Automatic
    {
        get
        {
            if (_propertyControl.RespondsTo("Automatic"))
            {
                return ((dynamic)_propertyControl).Automatic;
            }
            return false;
        }
        set
        {
            // The write is silently skipped unless the control has the member and reports
            // AutoAvailable as true.
            if (_propertyControl.RespondsTo("Automatic") && AutoAvailable)
            {
                _application.RunSyncInUIThread<object>(() => ((dynamic)_propertyControl).Automatic = value);
            }
        }
    }

    public int Step
    {
        get
        {
            if (_propertyControl.RespondsTo("Step"))
            {
                return ((dynamic)_propertyControl).Step;
            }
            // Controls without a Step member report 0.
            return 0;
        }
    }
}
