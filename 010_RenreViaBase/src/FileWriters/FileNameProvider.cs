namespace RenreVia.Base.FileWriters
{
    /// <summary>
    /// Implementation of TemplatedFilenameProvider using the standard RenreVia user settings, to standardise file output
    /// </summary>
    public class FileNameProvider : TemplatedFilenameProvider
    {
        /// <summary>
        /// When no parameter set is given, one is built that contains only the target name.
        /// </summary>
        public FileNameProvider(string captureFolder, string objectName, FileNameSettings settings, FilenameParameters parameterSet = null)
            : base(captureFolder, settings.BuildTemplateSet(), parameterSet ?? BuildParameters(objectName))
        {

        }

        /// <summary>
        /// Create a provider using an explicit set of filename parameters
        /// </summary>
        /// <param name="captureFolder"></param>
        /// <param name="parameters"></param>
        /// <param name="settings"></param>
        public FileNameProvider(string captureFolder, FilenameParameters parameters, FileNameSettings settings) : base (captureFolder, settings.BuildTemplateSet(), parameters)
        {
        }

        private static FilenameParameters BuildParameters(string objectName)
        {
            var result = new FilenameParameters();
            result[TemplateParameter.TargetName] = objectName;

            return result;
        }
    }
}
