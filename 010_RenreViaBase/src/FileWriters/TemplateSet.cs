/*
 * Holds the filename templates for each kind of output, and Verify fills any empty live-stack
 * template from the folder part of SequenceTemplate.
 */
using System;

namespace RenreVia.Base.FileWriters
{
    public class TemplateSet
    {
        public string VideoFileTemplate { get; set; }
        public string SequenceTemplate { get; set; }
        public string LiveStackTemplate { get; set; }
        public string LiveStackRawTemplate { get; set; }
        public string LiveStackProcessedTemplate { get; set; }

        /// <summary>
        /// Updates the templates so that they are set where not pre-defined
        /// </summary>
        public void Verify()
        {
            if (string.IsNullOrEmpty(LiveStackTemplate))
            {
                // SequenceTemplate must be set and contain a backslash, because everything before
                // its last backslash is kept as the folder.
                LiveStackTemplate = SequenceTemplate.Substring(0, SequenceTemplate.LastIndexOf('\\'))
                    + "\\{AutoSave}\\Stack_{BitDepth}bits_{StackedFrames}frames_{TotalExposure}";
            }

            if (string.IsNullOrEmpty(LiveStackRawTemplate))
            {
                // For example, C:\cap\{TargetName}\frame_{Index} gives
                // C:\cap\{TargetName}\rawframes\frame_{Index}.
                LiveStackRawTemplate = SequenceTemplate.Substring(0, SequenceTemplate.LastIndexOf('\\'))
                    + "\\rawframes\\frame_{Index}";
            }
            if (string.IsNullOrEmpty(LiveStackProcessedTemplate))
            {
                LiveStackProcessedTemplate = SequenceTemplate.Substring(0, SequenceTemplate.LastIndexOf('\\'))
                    + "\\processed\\Stack_{StackedFrames}frames_{TotalExposure}";
            }
        }
    }
}
