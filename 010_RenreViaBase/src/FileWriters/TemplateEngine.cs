/*
 * Expands filename templates in which tags such as {Index} or {Date:sz} stand for capture
 * parameters. FindSubstitutionPoints scans a template and yields each well-formed tag with its
 * position, length, name and optional format. In strict mode a malformed tag throws
 * BadTemplateException; otherwise the tag is skipped and stays as literal text.
 * SubstituteParameters collects those points, then replaces them from the end of the string
 * backwards with values from the parameter dictionary, rendered by Format according to the
 * TemplateParameter the tag names and its format letters. CheckValidFormat limits which letters
 * each tag accepts, and the HighlightErrorPoint overloads build the excerpts shown in error
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenreVia.Base.FileWriters;

namespace RenreVia.Base.FileWriters
{
    /// <summary>
    /// Holds no state: every member is static and works only on its arguments.
    /// </summary>
    public class TemplateEngine
    {
        /// <summary>
        /// Returns the template with every recognised tag replaced. A tag whose name matches no
        /// dictionary key becomes an empty string. With strict false, malformed or unknown tags are
        /// not substitution points, so they pass through unchanged. A null or empty template
        /// returns an empty string without reading parameters.
        /// </summary>
        public static string SubstituteParameters(string template, FilenameParameters parameters, bool strict)
        {
            if (string.IsNullOrEmpty(template))
            {
                return "";
            }

            // ToList forces the scan to finish before any edit, so in strict mode a bad tag
            // anywhere throws before the text is changed. The list also lets the points be sorted
            // by position.
            var substitutionPoints = FindSubstitutionPoints(template, strict).ToList();
            var parameterValues = parameters.ToDictionary();

            // iterate backwards as removing text might invalidate indices after the edit point
            foreach (SubstitutionPoint subst in substitutionPoints.OrderByDescending(x => x.Start))
            {
                // The key match ignores case, so {index} finds an Index entry. When nothing
                // matches, FirstOrDefault returns a default pair whose Key is null, and the test
                // below detects that.
                var param = parameterValues.FirstOrDefault(x => x.Key.ToString().ToLower() == subst.Name.ToLower());

                if (param.Key != null)
                {
                    // A missing format is passed as an empty string, so Format's letter checks
                    // never see null.
                    object formatted = Format(param.Value, param.Key, subst.Format ?? "");
                    template = Substitute(template, subst, formatted);
                }
                else
                {
                    template = Substitute(template, subst, "");
                }
            }
            // This loops because one Replace pass only shortens a run of backslashes: three become
            // two and need a second pass. For example, a\{Temperature}\b with no temperature gives
            // a\\b, then a\b.
            while (template.Contains(@"\\"))
            {
                // A substitution that produced an empty value may leave doubled path separators behind.  Remove them.
                template = template.Replace(@"\\", @"\");
            }
            return template;
        }

        /// <summary>
        /// Puts substitution in place of the span Start to Start+Length. Text after the span
        /// shifts, which is why callers work from the last point to the first. The object is
        /// converted by string concatenation, so null becomes empty.
        /// </summary>
        private static string Substitute(string template, SubstitutionPoint subst, object substitution)
        {
            return template.Substring(0, subst.Start)
                + substitution
                + template.Substring(subst.Start + subst.Length);
        }

        /// <summary>
        /// Renders a value for the tag named paramName, which is parsed as a TemplateParameter
        /// ignoring case. Date and time cases unbox the value as DateTime and Index unboxes it as
        /// int, so a value of another type throws InvalidCastException. The listed plain cases use
        /// the value's text, or empty for null.
        /// </summary>
        private static object Format(object parameterValue, string paramName, string substFormat)
        {
            if (Enum.TryParse<TemplateParameter>(paramName, true, out var paramType))
            {
                switch (paramType)
                {
                    case TemplateParameter.DateTime:
                        {
                            var dt = (DateTime)parameterValue;
                            // Format letter j selects the compact JuposDateTime form and ignores
                            // other letters. Otherwise the date and time are joined with T, each
                            // applying z on its own. For example, format s in local time gives
                            // 2018-09-18T21:34:45.
                            if (substFormat.ToLower().Contains("j"))
                            {
                                return JuposDateTime(dt);
                            }
                            else
                            {
                                return GetDateString(dt, substFormat) + "T" + GetTimeString(dt, substFormat);
                            }
                        }
                    case TemplateParameter.Date:
                        return GetDateString((DateTime)parameterValue, substFormat);
                    case TemplateParameter.FrameDate:
                        return GetDateString((DateTime)parameterValue, substFormat);
                    case TemplateParameter.Time:
                        return GetTimeString((DateTime)parameterValue, substFormat);
                    case TemplateParameter.FrameTime:
                        DateTime frameTime = (DateTime)parameterValue;
                        if (substFormat.ToLower().Contains("j"))
                        {
                            return JuposDateTime(frameTime);
                        }
                        else
                        {
                            return GetTimeString(frameTime, substFormat);
                        }
                    // The format is a single digit from 2 to 7, enforced by CheckValidFormat, and
                    // sets the zero-padded width. Index 7 with format 3 gives 007; with no format
                    // the width is 5, giving 00007. Longer numbers are not cut.
                    case TemplateParameter.Index:
                        int idx = (int)parameterValue;
                        if (!string.IsNullOrEmpty(substFormat))
                        {
                            return idx.ToString("D" + substFormat);
                        }
                        else
                        {
                            return string.Format("{0:D5}", idx);
                        }
                    case TemplateParameter.Temperature:
                        // The value is nullable, so a missing reading renders as nothing instead
                        // of failing. A present value gets one decimal place: -12.34 becomes
                        // -12.3.
                        double? temp = (double?)parameterValue;
                        if (temp == null)
                        {
                            return "";
                        }
                        else
                        {
                            return string.Format("{0:F1}", temp.Value);
                        }
                    case TemplateParameter.TargetName:
                        // A null or empty target falls back to
                        // OldFileNameProvider.DefaultObjectName, so this path segment is never
                        // empty.
                        var target = parameterValue != null ? parameterValue.ToString() : null;
                        if (string.IsNullOrEmpty(target))
                        {
                            return OldFileNameProvider.DefaultObjectName;
                        }
                        else
                        {
                            return target;
                        }
                    case TemplateParameter.Exposure:
                    case TemplateParameter.SubExposure:
                        // value will be a float or nothing, as frame exposure is optional
                        if (parameterValue != null)
                        {
                            // Size bands pick the unit and precision. For example, 0.0005 gives
                            // 0.50ms, 0.005 gives 5.0ms, 0.25 gives 250ms, 2.5 gives 2.5s and 90
                            // gives 90s.
                            var exposureSeconds = Convert.ToSingle(parameterValue);
                            if (exposureSeconds < 0.001)
                            {
                                return $"{exposureSeconds * 1000:F2}ms";
                            }
                            else if (exposureSeconds < 0.01)
                            {
                                return $"{exposureSeconds * 1000:F1}ms";
                            }
                            else if (exposureSeconds < 1f)
                            {
                                return $"{exposureSeconds * 1000:F0}ms";
                            }
                            else if (exposureSeconds < 60f)
                            {
                                return $"{exposureSeconds:F1}s";
                            }
                            else
                            {
                                return $"{exposureSeconds:F0}s";
                            }
                        }
                        else
                        {
                            return "";
                        }
                    case TemplateParameter.BitDepth:
                    case TemplateParameter.TotalExposure:
                    case TemplateParameter.StackedFrames:
                    case TemplateParameter.Gain:
                    case TemplateParameter.BlackLevel:
                    case TemplateParameter.Camera:
                    case TemplateParameter.Filter:
                    case TemplateParameter.AutoSave:
                    case TemplateParameter.Extension:
                    case TemplateParameter.FrameType:
                    default:
                        return parameterValue?.ToString() ?? "";
                }
            }
            // Fallback for names that do not parse as a TemplateParameter: the value's text, or
            // empty for null.
            return parameterValue?.ToString() ?? "";
        }

        /// <summary>
        /// Builds a compact stamp of the form yyyy-MM-dd-HHmm_t, where t is the tenth of a minute:
        /// seconds divided by 6, from 0 to 9. For example, 21:34:45 on 2018-09-18 gives
        /// 2018-09-18-2134_7. No time-zone conversion is applied.
        /// </summary>
        private static string JuposDateTime(DateTime dtUtc)
        {
            return string.Format(
                "{0:D4}-{1:D2}-{2:D2}-{3:D2}{4:D2}_{5:D1}",
                dtUtc.Year,
                dtUtc.Month,
                dtUtc.Day,
                dtUtc.Hour,
                dtUtc.Minute,
                dtUtc.Second / 6);
        }
        /// <summary>
        /// Returns HH:mm:ss in 24-hour form, taken from after the T of the sortable s pattern.
        /// Letter z keeps the value as given and appends Z. Letter u keeps it as given with no
        /// suffix. With neither letter, ToLocalTime converts it first. For example, 21:34:45 with z
        /// gives 21:34:45Z.
        /// </summary>
        private static string GetTimeString(DateTime dt, string format)
        {
            bool bUTC = format.ToLower().Contains("z");
            bool bRaw = format.ToLower().Contains("u");

            // unless Z or U (utc or raw) specified, assume wanting local time
            if (!(bUTC || bRaw))
            {
                dt = dt.ToLocalTime();
            }

            // time (24h)
            string isoDateTime = dt.ToString("s");
            int nIdxT = isoDateTime.IndexOf('T');

            return isoDateTime.Substring(nIdxT + 1) + (bUTC ? "Z" : "");
        }

        /// <summary>
        /// Letter z keeps the date as given. Otherwise the value is converted to local time, and
        /// with y a local time before noon moves back 12 hours: 03:00 on the 19th is dated the
        /// 18th. Letter y has no effect when z is present. Letter s then gives yyyy-MM-dd; without
        /// it the culture's short date pattern is used.
        /// </summary>
        private static string GetDateString(DateTime dt, string format)
        {
            bool bUTC = format.ToLower().Contains("z");
            bool bNight = format.ToLower().Contains("y");

            // unless Z (utc) specified, assume wanting local time
            if (!bUTC)
            {
                dt = dt.ToLocalTime();
                if (bNight)
                {
                    if (dt.Hour < 12)
                    {
                        dt = dt.AddHours(-12);
                    }
                }
            }
            if (format.ToLower().Contains("s"))
            {
                // date (for filenames): 2018-09-18
                string isoDateTime = dt.ToString("s");
                int nIdxT = isoDateTime.IndexOf('T');
                return isoDateTime.Substring(0, nIdxT);
            }
            else
            {
                // default
                return dt.ToShortDateString();
            }
        }

        /// <summary>
        /// A tag is { followed by a name, an optional : and format, then }. The name must parse as
        /// a TemplateParameter ignoring case, and any format must pass CheckValidFormat. Strict
        /// errors are thrown only while the result is being enumerated. For example, {Date:sz} at
        /// position 0 yields Start 0, Length 9, name Date and format sz. A } with no preceding { is
        /// plain text.
        /// </summary>
        public static IEnumerable<SubstitutionPoint> FindSubstitutionPoints(string template, bool strict)
        {
            // split out into separate step so it is lazily evaluated
            // otherwise we block on the existing use which is filename validation
            // and slow everything down

            int current = 0;
            while (!string.IsNullOrEmpty(template) && current > -1 && current < template.Length)
            {
                current = template.IndexOf('{', current);
                if (current > -1)
                {
                    // The first }, : or { after the opening brace decides the case: the tag
                    // closes, a format starts, or a brace is nested.
                    int nextCurlyBrace = template.IndexOfAny(new[] { '}', ':', '{' }, current + 1);
                    if (nextCurlyBrace == -1)
                    {
                        if (strict)
                        {
                            throw new BadTemplateException("Tag not closed : " + HighlightErrorPoint(template, current));
                        }
                        // In non-strict mode the scan resumes one character later. No } follows,
                        // so any later braces are also left as text.
                        current++;
                        continue;
                    }
                    int formatIdx = -1;
                    char foundChar = template[nextCurlyBrace];
                    switch (foundChar)
                    {
                        case '{':
                            // This might happen for instance with template {{time}}, which is technically a valid escape sequence, but we
                            // just disallow it anyway.
                            if (strict)
                            {
                                throw new BadTemplateException("Nested tags not allowed : " + HighlightErrorPoint(template, nextCurlyBrace));
                            }
                            // In non-strict mode the scan continues after the inner brace,
                            // skipping both braces. In {{time}}, neither brace starts a tag and
                            // the text stays unchanged.
                            current = nextCurlyBrace + 1;
                            continue;
                        case ':':
                            formatIdx = nextCurlyBrace + 1;
                            // The format runs up to the next delimiter, so a format cannot contain
                            // :, { or }.
                            nextCurlyBrace = template.IndexOfAny(new[] { '}', ':', '{' }, formatIdx);
                            if (nextCurlyBrace == -1)
                            {
                                if (strict)
                                {
                                    throw new BadTemplateException("Tag not closed after format : " + HighlightErrorPoint(template, formatIdx - 1));
                                }
                                // current still points at the opening brace, so the increment
                                // moves the scan past it.
                                current++;
                                continue;
                            }
                            if (template[nextCurlyBrace] != '}')
                            {
                                if (strict)
                                {
                                    throw new BadTemplateException("Tag not closed correctly after format : " + HighlightErrorPoint(template, nextCurlyBrace));
                                }
                                current = nextCurlyBrace + 1;
                                continue;
                            }
                            break;
                    }

                    if (formatIdx == -1)
                    {
                        // The name is the text strictly between the braces; for {Index} at
                        // position 0, Substring(1, 5) gives Index.
                        var paramName = template.Substring(current + 1, nextCurlyBrace - current - 1);

                        if (string.IsNullOrEmpty(paramName))
                        {
                            if (strict)
                            {
                                throw new BadTemplateException("Empty Tag : " + HighlightErrorPoint(template, current, 2));
                            }
                            current = nextCurlyBrace + 1;
                            continue;
                        }
                        // Parsing ignores case, so {index} and {INDEX} are both accepted, and the
                        // point keeps the spelling used in the template.
                        if (!Enum.TryParse<TemplateParameter>(paramName, true, out var paramType))
                        {
                            // Unknown param type
                            if (strict)
                            {
                                throw new BadTemplateException("Unknown Tag : " + HighlightErrorPoint(template, current, nextCurlyBrace - current + 1));
                            }
                            current = nextCurlyBrace + 1;
                            continue;
                        }
                        yield return new SubstitutionPoint(current, nextCurlyBrace - current + 1, paramName);
                    }
                    else
                    {
                        // formatIdx is one past the colon, so the name length is formatIdx -
                        // current - 2. For {Date:sz} at position 0, formatIdx is 6 and
                        // Substring(1, 4) gives Date.
                        var paramName = template.Substring(current + 1, formatIdx - current - 2);
                        if (string.IsNullOrEmpty(paramName))
                        {
                            if (strict)
                            {
                                throw new BadTemplateException("Empty Tag : " + HighlightErrorPoint(template, current, 2));
                            }
                            current = nextCurlyBrace + 1;
                            continue;
                        }
                        var paramFormat = template.Substring(formatIdx, nextCurlyBrace - formatIdx);
                        if (string.IsNullOrEmpty(paramFormat))
                        {
                            if (strict)
                            {
                                throw new BadTemplateException("Empty Tag Format : " + HighlightErrorPoint(template, current, nextCurlyBrace - current + 1));
                            }
                            current = nextCurlyBrace + 1;
                            continue;
                        }

                        if (!Enum.TryParse<TemplateParameter>(paramName, true, out var paramType))
                        {
                            // Unknown param type
                            if (strict)
                            {
                                throw new BadTemplateException("Unknown Tag : " + HighlightErrorPoint(template, current, nextCurlyBrace - current + 1));
                            }
                            current = nextCurlyBrace + 1;
                            continue;
                        }

                        if (!CheckValidFormat(paramType, paramFormat))
                        {
                            if (strict)
                            {
                                throw new BadTemplateException("Bad Format : " + HighlightErrorPoint(template, current, nextCurlyBrace - current + 1));
                            }
                            current = nextCurlyBrace + 1;
                            continue;
                        }

                        yield return new SubstitutionPoint(current, nextCurlyBrace - current + 1, paramName, paramFormat);
                    }

                    // Moves past the opening brace of the tag just yielded. A well-formed tag
                    // contains no other {, so the next search lands beyond it.
                    current++;
                }
            }
        }

        /// <summary>
        /// Lists the format letters each tag allows, compared ignoring case. Target, camera,
        /// filter, extension and every unlisted parameter reject any format. Index allows exactly
        /// one digit from 2 to 7.
        /// </summary>
        private static bool CheckValidFormat(TemplateParameter paramType, string formatString)
        {
            switch (paramType)
            {
                case TemplateParameter.DateTime:
                    return CheckValidFormat("SZJ", formatString);
                case TemplateParameter.TargetName:
                case TemplateParameter.Camera:
                case TemplateParameter.Filter:
                case TemplateParameter.Extension:
                    return false;
                case TemplateParameter.Date:
                    return CheckValidFormat("SZY", formatString);
                case TemplateParameter.FrameDate:
                    return CheckValidFormat("SZ", formatString);
                case TemplateParameter.Time:
                    return CheckValidFormat("ZU", formatString);
                case TemplateParameter.Index:
                    return CheckValidFormat("234567", formatString) && formatString.Length == 1;
                case TemplateParameter.FrameTime:
                    return CheckValidFormat("JZU", formatString);
                default:
                    return false;
            }

        }

        /// <summary>
        /// Returns true when every character of formatString appears in allowedFormats, ignoring
        /// case. Letters may repeat and order does not matter, so zs and szz both pass for Date. An
        /// empty string would pass, but callers reject empty formats earlier.
        /// </summary>
        private static bool CheckValidFormat(string allowedFormats, string formatString)
        {
            allowedFormats = allowedFormats.ToLower();
            string d = formatString.ToLower();
            for (int i = 0; i < d.Length; i++)
            {
                char c = d[i];
                if (!allowedFormats.Contains(c)) return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the exact text of the offending tag, for example {} for an empty tag.
        /// </summary>
        private static string HighlightErrorPoint(string template, int start, int length)
        {
            return template.Substring(start, length);
        }

        /// <summary>
        /// Shows up to five characters before the error point, that character wrapped in &gt;&gt;
        /// and &lt;&lt;, then up to four characters after it. For example, abc{def with start 3
        /// gives abc&gt;&gt;{&lt;&lt;def.
        /// </summary>
        private static string HighlightErrorPoint(string template, int start)
        {
            const int ctxLength = 5;
            int begin = Math.Max(0, start - ctxLength);
            int end = Math.Min(start + ctxLength, template.Length);
            string bit = template.Substring(begin, start - begin) + ">>" + template.Substring(start, 1) + "<<";
            if (end > start)
            {
                bit += template.Substring(start + 1, end - start - 1);
            }
            return bit;
        }
    }
}
