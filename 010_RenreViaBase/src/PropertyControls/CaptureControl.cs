/*
 * Holds a device's property controls grouped by category, and lets callers look them up, save
 * their values and load them back. Two parallel lists hold the categories and their control lists
 * at matching indexes, and FindIndex creates both entries the first time a category is used.
 * Adding a control hooks its Changed event so that changes come back out as ControlChanged, and
 * additions, removals and disposal are announced through CollectionChanged. Profiles are text
 * files of "name=value" lines: saving writes every available control, while loading parses the
 * lines with ReadValues, matches names loosely and applies settings that need a stopped preview
 * before the rest.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.PropertyControls
{
    public sealed class CaptureControl : IDisposable, INotifyCollectionChanged
    {
        private readonly string _deviceName;
        private readonly string _captureProviderDescription;

        /// <summary>
        /// Category names, index-aligned with _categoryControls: the controls of _categoryNames[i]
        /// live in _categoryControls[i].
        /// </summary>
        private readonly List<CategoryName> _categoryNames = new List<CategoryName>();
        /// <summary>
        /// Not readonly because Dispose sets it to null, after which both Find overloads throw
        /// ObjectDisposedException.
        /// </summary>
        private List<List<IBasePropertyControl>> _categoryControls = new List<List<IBasePropertyControl>>();
        /// <summary>
        /// Monitor locks are re-entrant, so a method holding this lock can call FindIndex or Find,
        /// which take it again, without deadlocking.
        /// </summary>
        private readonly object _lock = new object();

        public CaptureControl(string deviceName, string captureProviderDescription)
        {
            _deviceName = deviceName;
            _captureProviderDescription = captureProviderDescription;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                Logger.Info("Cleaning up camera controls");
                // Only controls that implement IDisposable are disposed; the others are just
                // dropped along with the lists.
                foreach (var control in _categoryControls.SelectMany(x => x))
                {
                    (control as IDisposable)?.Dispose();
                }

                _categoryNames.Clear();
                _categoryControls.Clear();
                _categoryControls = null;
                // Reset is raised after both lists are emptied, telling listeners that every item
                // is gone at once.
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public event EventHandler<ControlChangedEventArgs> ControlChanged;
        public void AddControl(CategoryName category, IBasePropertyControl control)
        {
            lock (_lock)
            {
                // Creates the category on first use, so a new category needs no separate
                // registration.
                var categoryIndex = FindIndex(category);
                // The handler is attached before Initialize, so a Changed event raised during
                // initialization already reaches ControlChanged subscribers.
                control.Changed += control_Changed;
                control.Initialize();
                _categoryControls[categoryIndex].Add(control);
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, control));
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Writes the available controls category by category; controls marked DeviceIndependent,
        /// such as the filter wheel, are skipped unless includDeviceIndependent is true.
        /// </summary>
        public void WriteState(TextWriter tw, bool includDeviceIndependent = false)
        {
            lock (_lock)
            {
                foreach (var controls in _categoryControls)
                    foreach (var control in controls)
                        if (includDeviceIndependent || !control.DeviceIndependent)
                            if (control.Available)
                                control.WriteValue(tw);
            }
        }

        public IBasePropertyControl Find(CommonPropertyIDs id)
        {
            lock (_lock)
            {
                if (_categoryControls == null)
                {
                    throw new ObjectDisposedException("The capture control has already been disposed.");
                }
                // Searches the categories in insertion order and returns the first control with
                // this id, or null if none has it.
                return _categoryControls.SelectMany(list => list).FirstOrDefault(pc => pc.Id == id);
            }
        }

        #region IControlProvider Members
        public IEnumerable<CategoryName> ControlCategories => _categoryNames;

        public IEnumerable<IBasePropertyControl> GetControls(CategoryName category)
        {
            lock (_lock)
            {
                // Checking Contains first keeps a plain lookup from creating the category through
                // FindIndex.
                if (!_categoryNames.Contains(category))
                    return new IBasePropertyControl[] { };
                var categoryIndex = FindIndex(category);

                // Returns the category's own list rather than a copy, unlike GetControls(), which
                // returns a snapshot.
                return _categoryControls[categoryIndex];
            }
        }

        public IEnumerable<IBasePropertyControl> GetControls()
        {
            lock (_lock)
            {
                // ToList takes the snapshot under the lock, so later additions or removals do not
                // change the caller's sequence.
                return _categoryControls.SelectMany(x => x).ToList();
            }
        }

        public IBasePropertyControl Find(CategoryName category, CommonPropertyIDs id)
        {
            lock (_lock)
            {
                // As in GetControls(category), an unknown category yields null instead of being
                // created.
                if (!_categoryNames.Contains(category))
                    return null;
                var categoryIndex = FindIndex(category);
                return _categoryControls[categoryIndex].FirstOrDefault(ibpc => ibpc.Id == id);
            }
        }

        public bool SetStopPreviewProperties(Dictionary<string, string> valuesToLoad)
        {
            var ok = true;
            // Keeps only entries whose key matches a control that needs the preview stopped, and
            // applies them in ascending LoadOrder; keys that match no control are ignored.
            foreach (var data in valuesToLoad
                .Select(x => (data: x, control: Find(x.Key)))
                .Where(x => x.control != null && x.control.StopPreviewWhenChanging)
                .OrderBy(x => x.control.LoadOrder).ToList())
            {
                var control = data.control;
                try
                {
                    // FrameRate is skipped in this pass even when it needs a stopped preview.
                    if (control.StopPreviewWhenChanging && control.Id != CommonPropertyIDs.FrameRate)
                        control.ReadValue(data.data.Value);
                }
                catch (Exception ex)
                {
                    // A failing setting is logged and makes the result false, but the remaining
                    // settings are still applied.
                    ok = false;
                    Logger.Error(ex, $"Loading profile: Setting property {control.Name.CanonicalName} to value '{data.data.Value}'", null, true);
                }
            }
            return ok;
        }

        public bool SetNotStopPreviewProperties(Dictionary<string, string> valuesToLoad)
        {
            var ok = true;
            // Perform this in a particular order
            foreach (var data in valuesToLoad
                    .Select(x => (data: x, control: Find(x.Key)))
                    .Where(x => x.control != null && !x.control.StopPreviewWhenChanging)
                    .OrderBy(x => x.control.LoadOrder).ToList())
            {
                var control = data.control;
                if (control == null)
                    continue;
                try
                {
                    if (!control.StopPreviewWhenChanging)
                        control.ReadValue(data.data.Value);
                }
                catch (Exception ex)
                {
                    ok = false;
                    Logger.Error(ex, $"Loading profile: Setting property {control.Name.CanonicalName} to value '{data.data.Value}'", null, true);
                }
            }
            return ok;
        }

        public void SaveState(TextWriter tw)
        {
            lock (_lock)
            {
                // Unlike WriteState, this includes device-independent controls and leaves out only
                // unavailable ones.
                foreach (var controls in _categoryControls)
                    foreach (var control in controls)
                        if (control.Available)
                            control.WriteValue(tw);
            }
        }

        /// <summary>
        /// Writes every available control to the named capture profile, one "name=value" line each.
        /// </summary>
        public void SaveCaptureProfile(string profileName)
        {
            var fileName = CaptureProfilesModel.MakeProfileFileName(profileName);
            // The directory is created first because StreamWriter does not create missing folders;
            // an existing profile with the same name is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            using (var sw = new StreamWriter(fileName))
            {
                SaveState(sw);
            }
            Logger.Info($"Saved capture profile '{profileName}' to {fileName}");
        }

        /// <summary>
        /// Applies the named capture profile: first the settings that need the preview stopped,
        /// then the others. Returns false if the profile is missing or a setting failed to load.
        /// </summary>
        public bool LoadCaptureProfile(string profileName)
        {
            var fileName = CaptureProfilesModel.MakeProfileFileName(profileName);
            if (!File.Exists(fileName))
            {
                Logger.Warn($"Capture profile '{profileName}' not found at {fileName}");
                return false;
            }

            var values = ReadValues(File.ReadAllLines(fileName));

            Logger.Info($"Loading capture profile '{profileName}' ({values.Count} settings)");
            // The &= operator does not short-circuit, so the second pass runs even after the first
            // reports a failure, and the result is true only if both passes succeed.
            var ok = SetStopPreviewProperties(values);
            ok &= SetNotStopPreviewProperties(values);
            return ok;
        }

        /// <summary>
        /// The settings of "Name=value" lines, as SaveState writes them (profiles and saved camera
        /// state).
        /// </summary>
        internal static Dictionary<string, string> ReadValues(IEnumerable<string> lines)
        {
            var values = new Dictionary<string, string>();
            foreach (var line in lines)
            {
                // Blank lines, comments and "[section]" headers carry no setting.
                var trimmed = line.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith(";") || trimmed.StartsWith("["))
                    continue;
                // The position of '=' is found on the untrimmed line, and a line that starts with
                // '=' or has none is skipped.
                var eq = line.IndexOf('=');
                if (eq <= 0)
                    continue;
                // A later line for the same setting wins.
                values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
            }
            return values;
        }

        private IBasePropertyControl Find(string key)
        {
            lock (_lock)
            {
                if (_categoryControls == null)
                {
                    throw new ObjectDisposedException("The capture control has already been disposed.");
                }
                // Resolves a profile key to the first control, in category order, whose name
                // matches it.
                return _categoryControls.SelectMany(list => list).FirstOrDefault(prop => Matches(key, prop.Name));
            }
        }

        private static bool Matches(string key, PropertyName name)
        {
            // An exact match on either the canonical or the display name is checked first.
            if (name.CanonicalName == key || name.DisplayName == key)
            {
                return true;
            }
            // Otherwise only letters are compared, ignoring case: "frame_rate" and "Frame Rate"
            // both become "FRAMERATE". The display name takes no part in this loose match.
            if (NormalizeName(key) == NormalizeName(name.CanonicalName))
                return true;
            return false;
        }

        private static string NormalizeName(string name)
        {
            // Digits, spaces and punctuation are dropped before upper-casing, so "Gain 1" and
            // "Gain 2" both become "GAIN" and compare equal.
            return new string((name).Where(Char.IsLetter).ToArray()).ToUpperInvariant();
        }

        #endregion

        private int FindIndex(CategoryName category)
        {
            lock (_lock)
            {
                // Returns the existing index; otherwise it appends a name and an empty list
                // together so both lists stay aligned, and the new index is the last one.
                var index = _categoryNames.IndexOf(category);
                if (index != -1)
                    return index;
                _categoryNames.Add(category);
                _categoryControls.Add(new List<IBasePropertyControl>());
                return _categoryControls.Count - 1;
            }
        }

        private void control_Changed(object sender, EventArgs e)
        {
            // The changed control is passed on in Control, and the original event arguments are
            // dropped.
            ControlChanged?.Invoke(this, new ControlChangedEventArgs { Control = sender });
        }

        public void Refresh()
        {
            try
            {
                lock (_lock)
                {
                    foreach (var controls in _categoryControls)
                        foreach (IBasePropertyControl control in controls)
                            control.Refresh();
                }
            }
            catch (Exception ex)
            {
                // Tags the exception with the camera category, the provider description and the
                // device name; the bare throw that follows keeps the original stack trace.
                SetExceptionData(ex);
                throw;
            }
        }

        private void SetExceptionData(Exception e)
        {
            e.SetCategory("Camera");
            e.SetSubCategory(_captureProviderDescription);
            e.SetDevice(_deviceName);
        }

        public void RemoveControl(IBasePropertyControl control)
        {
            lock (_lock)
            {
                // Removes the control from every category list that holds it; a category stays
                // even when its list becomes empty.
                foreach (var list in _categoryControls)
                    if (list.Contains(control))
                        list.Remove(control);
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, control));
            }
        }

        public void RemoveControl(CommonPropertyIDs propertyId)
        {
            // Only the first control with this id is removed.
            var control = Find(propertyId);
            if (control != null)
                RemoveControl(control);
        }

        /// <summary>
        /// Check whether any control currently blocks profile saving
        /// </summary>
        /// <returns>True if we are blocked </returns>
        public bool SavingProfileBlocked()
        {
            // A control blocks saving by returning a non-empty reason from BlocksProfileSaving,
            // while null or empty means no block.
            return GetControls().Any(x => !string.IsNullOrEmpty(x.BlocksProfileSaving()));
        }
        /// <summary>
        /// Details about the reason why profile saving is blocked
        /// </summary>
        /// <returns>Null or an explanatation string</returns>
        public string SavingBlockedReason()
        {
            // Returns the first non-empty reason in category order, or null when nothing blocks,
            // in line with SavingProfileBlocked.
            return GetControls().Select(x => x.BlocksProfileSaving()).FirstOrDefault(x => !string.IsNullOrEmpty(x));
        }
    }
}
