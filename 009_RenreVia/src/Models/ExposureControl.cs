/*
 * Extends Control for exposure controls, keeping a typed reference so ExposureMs can be read and
 * set directly through the IExposureProperty interface, alongside the inherited Control members.
 */
using RenreVia.Base.PropertyControls;

namespace RenreVia.Models;

public class ExposureControl : Control
{
    private readonly IExposurePropertyControl _propertyControl;

    public ExposureControl(IExposurePropertyControl propertyControl, Application application) : base(propertyControl,
        application)
    {
        _propertyControl = propertyControl;
    }

    public double ExposureMs
    {
        get => ((IExposureProperty)_propertyControl).ExposureMs;
        set => ((IExposureProperty)_propertyControl).ExposureMs = value;
    }
}
