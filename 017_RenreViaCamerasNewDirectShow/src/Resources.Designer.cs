namespace RenreVia.Cameras.NewDirectShow
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Resources;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("RenreVia.Cameras.NewDirectShow.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string CaptureControlFactory_BuildControls_Camera_Control =>
            ResourceManager.GetString("CaptureControlFactory_BuildControls_Camera_Control", resourceCulture);

        internal static string CaptureControlFactory_BuildControls_Video_Format =>
            ResourceManager.GetString("CaptureControlFactory_BuildControls_Video_Format", resourceCulture);

        internal static string CaptureControlFactory_BuildControls_Video_Proc_Amp =>
            ResourceManager.GetString("CaptureControlFactory_BuildControls_Video_Proc_Amp", resourceCulture);

        internal static string CaptureProvider_GetStatus__estimated_ =>
            ResourceManager.GetString("CaptureProvider_GetStatus__estimated_", resourceCulture);

        internal static string CaptureProvider_GetStatus_Info_unavailble =>
            ResourceManager.GetString("CaptureProvider_GetStatus_Info_unavailble", resourceCulture);

        internal static string CaptureProvider_MakeMenuOptions_Video_Capture_Filter =>
            ResourceManager.GetString("CaptureProvider_MakeMenuOptions_Video_Capture_Filter", resourceCulture);

        internal static string CaptureProvider_MakeMenuOptions_Video_Capture_Pin =>
            ResourceManager.GetString("CaptureProvider_MakeMenuOptions_Video_Capture_Pin", resourceCulture);

        internal static string CaptureProvider_OnFgNotify_capture =>
            ResourceManager.GetString("CaptureProvider_OnFgNotify_capture", resourceCulture);

        internal static string CaptureProvider_OnFgNotify_Error_during__0___0x_1__ =>
            ResourceManager.GetString("CaptureProvider_OnFgNotify_Error_during__0___0x_1__", resourceCulture);

        internal static string CaptureProvider_OnFgNotify_preview =>
            ResourceManager.GetString("CaptureProvider_OnFgNotify_preview", resourceCulture);

        internal static string CaptureProvider_OnFgNotify_Stopping_Capture__Device_Lost___Select_New_Capture_Device =>
            ResourceManager.GetString("CaptureProvider_OnFgNotify_Stopping_Capture__Device_Lost___Select_New_Capture_Device", resourceCulture);

        internal static string CaptureProvider_ProviderDescription_DirectShow_Cameras__New_Code_ =>
            ResourceManager.GetString("CaptureProvider_ProviderDescription_DirectShow_Cameras__New_Code_", resourceCulture);

        internal static string CaptureProvider_SetupCaptureControl_Video_Format =>
            ResourceManager.GetString("CaptureProvider_SetupCaptureControl_Video_Format", resourceCulture);

        internal static string ColourSpaceControl_Name_Colour_Space___Compression =>
            ResourceManager.GetString("ColourSpaceControl_Name_Colour_Space___Compression", resourceCulture);

        internal static string CompressorPropertyControl_Name_Video_Compressor =>
            ResourceManager.GetString("CompressorPropertyControl_Name_Video_Compressor", resourceCulture);

        internal static string DeviceNameFixer_FixDeviceName_Unnamed_device =>
            ResourceManager.GetString("DeviceNameFixer_FixDeviceName_Unnamed_device", resourceCulture);

        internal static string DirectShowCapture_MakeMenuOptions__0__LX_mode_on_this_camera =>
            ResourceManager.GetString("DirectShowCapture_MakeMenuOptions__0__LX_mode_on_this_camera", resourceCulture);

        internal static string DirectShowCapture_MakeMenuOptions_Disable =>
            ResourceManager.GetString("DirectShowCapture_MakeMenuOptions_Disable", resourceCulture);

        internal static string DirectShowCapture_MakeMenuOptions_Enable =>
            ResourceManager.GetString("DirectShowCapture_MakeMenuOptions_Enable", resourceCulture);

        internal static string ExtendedExposureControl_Name_Exposure__s_ =>
            ResourceManager.GetString("ExtendedExposureControl_Name_Exposure__s_", resourceCulture);

        internal static string FrameFilterPropertyControl_Name_Frame_Divisor =>
            ResourceManager.GetString("FrameFilterPropertyControl_Name_Frame_Divisor", resourceCulture);

        internal static string FrameRatePropertyControl_Name_Frame_Rate__fps_ =>
            ResourceManager.GetString("FrameRatePropertyControl_Name_Frame_Rate__fps_", resourceCulture);

        internal static string ResolutionPropertyControl_Name_Resolution =>
            ResourceManager.GetString("ResolutionPropertyControl_Name_Resolution", resourceCulture);

        internal static string ResolutionPropertyControl_SearchForBinnedModes___Bin__0_x_1__ =>
            ResourceManager.GetString("ResolutionPropertyControl_SearchForBinnedModes___Bin__0_x_1__", resourceCulture);

        internal static string ResolutionPropertyControl_Value_Cannot_change_to_selected_resolution___try_changing_the_color_space_first_ =>
            ResourceManager.GetString("ResolutionPropertyControl_Value_Cannot_change_to_selected_resolution___try_changing_the_color_space_first_", resourceCulture);

        internal static string StreamConfigPropertyControl_UpdateMediaType_Cannot_change_resolution_frame_rate =>
            ResourceManager.GetString("StreamConfigPropertyControl_UpdateMediaType_Cannot_change_resolution_frame_rate", resourceCulture);
    }
}
